using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Game.Core.Configs;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Game
{
    /// <summary>
    /// The config reader of the app. Each table lives in its own file
    /// <c>&lt;configFolder&gt;/&lt;record type name without "_Record"&gt;.json</c>
    /// (e.g. <c>GoodsConf_Goods.json</c> for <c>GoodsConf_Goods_Record</c>). The file holds a JSON array of
    /// records, each a JSON object in protobuf's JSON form (field names as in the .proto, e.g. <c>"GoodsId"</c>);
    /// unknown fields are ignored. A table is read on first use and kept. A missing file is an empty table.
    /// A key names a field by its proto name, JSON name or C# property name (case-insensitive as a last resort).
    /// </summary>
    public class GameConfigReader : IConfigReader
    {
        /// <summary>
        /// Static and shared by every reader and every table.
        /// </summary>
        private static readonly JsonParser Parser =
            new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true));

        private readonly string _configFolder;
        private readonly Dictionary<Type, object> _tables = new Dictionary<Type, object>();
        private readonly object _lock = new object();

        /// <param name="configFolder">The folder of the table files (the app passes
        /// <c>Path.Combine(Application.streamingAssetsPath, "Config")</c>).</param>
        public GameConfigReader(string configFolder)
        {
            _configFolder = configFolder;
        }

        /// <summary>The table (file) name of a record type: its name without the "_Record" suffix.</summary>
        public static string GetTableName(Type recordType)
        {
            const string suffix = "_Record";
            var name = recordType.Name;
            // The comparison is ordinal. A type name without the suffix is used whole.
            return name.EndsWith(suffix, StringComparison.Ordinal) ? name.Substring(0, name.Length - suffix.Length) : name;
        }

        public T GetRecord<T>(string key, int value) where T : class, IMessage<T>, new()
        {
            // The first record in file order whose field equals the value, or null.
            return Find<T>((key, value));
        }

        public T GetRecord<T>(string key1, int value1, string key2, int value2) where T : class, IMessage<T>, new()
        {
            return Find<T>((key1, value1), (key2, value2));
        }

        public bool TryGetRecord<T>(string key, int value, out T record) where T : class, IMessage<T>, new()
        {
            record = Find<T>((key, value));
            return record != null;
        }

        /// <summary>
        /// TValue may be any type, such as an enum or a string; ValueEquals decides the match.
        /// </summary>
        public bool TryGetRecord<T, TValue>(string key, TValue value, out T record) where T : class, IMessage<T>, new()
        {
            record = Find<T>((key, value));
            return record != null;
        }

        public bool TryGetRecord<T>(string key1, int value1, string key2, int value2, out T record)
            where T : class, IMessage<T>, new()
        {
            record = Find<T>((key1, value1), (key2, value2));
            return record != null;
        }

        public bool TryGetRecord<T>(string key1, int value1, string key2, int value2, string key3, int value3,
            out T record) where T : class, IMessage<T>, new()
        {
            record = Find<T>((key1, value1), (key2, value2), (key3, value3));
            return record != null;
        }

        public void TraverseAllRecord<T>(Action<T> action) where T : class, IMessage<T>, new()
        {
            foreach (var record in GetTable<T>())
            {
                action(record);
            }
        }

        public void TraverseRecords<T>(string key, int value, Action<T> action) where T : class, IMessage<T>, new()
        {
            Traverse(action, (key, value));
        }

        public void TraverseRecords<T>(string key1, int value1, string key2, int value2, Action<T> action)
            where T : class, IMessage<T>, new()
        {
            Traverse(action, (key1, value1), (key2, value2));
        }

        /// <summary>
        /// Returns the first record in file order that meets all the conditions. Returns null for
        /// an empty table or when a key names no usable field.
        /// </summary>
        private T Find<T>(params (string Key, object Value)[] conditions) where T : class, IMessage<T>, new()
        {
            var fields = GetFields<T>(conditions);
            if (fields == null)
            {
                return null;
            }

            foreach (var record in GetTable<T>())
            {
                if (Matches(record, fields, conditions))
                {
                    return record;
                }
            }

            return null;
        }

        private void Traverse<T>(Action<T> action, params (string Key, object Value)[] conditions)
            where T : class, IMessage<T>, new()
        {
            var fields = GetFields<T>(conditions);
            if (fields == null)
            {
                return;
            }

            // A copy, so that the action may read other records of the same table.
            foreach (var record in GetTable<T>().ToArray())
            {
                if (Matches(record, fields, conditions))
                {
                    action(record);
                }
            }
        }

        private List<T> GetTable<T>() where T : class, IMessage<T>, new()
        {
            // The load also runs under the lock, so each table is read once even when threads
            // race, and other tables wait meanwhile. Callers share the cached list.
            lock (_lock)
            {
                if (_tables.TryGetValue(typeof(T), out var table))
                {
                    return (List<T>) table;
                }

                var records = Load<T>();
                // A missing file is cached as an empty table too, so the file is not looked for
                // again.
                _tables[typeof(T)] = records;
                return records;
            }
        }

        private List<T> Load<T>() where T : class, IMessage<T>, new()
        {
            var records = new List<T>();
            var path = Path.Combine(_configFolder, GetTableName(typeof(T)) + ".json");
            if (!File.Exists(path))
            {
                return records;
            }

            try
            {
                using (var document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    // EnumerateArray throws InvalidOperationException when the root is not an
                    // array; that is caught below.
                    foreach (var element in document.RootElement.EnumerateArray())
                    {
                        // Each element goes back to text because protobuf's JsonParser reads
                        // strings.
                        records.Add(Parser.Parse<T>(element.GetRawText()));
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException ||
                                      e is InvalidProtocolBufferException)
            {
                // Nothing is cached for a bad file, so the next lookup reads it again and throws
                // again.
                throw new InvalidDataException("Bad config table " + path + ": " + e.Message, e);
            }

            return records;
        }

        /// <summary>The fields named by the keys, or null when a key names no field (then nothing matches).</summary>
        private static FieldDescriptor[] GetFields<T>((string Key, object Value)[] conditions)
            where T : class, IMessage<T>, new()
        {
            // An instance is created only to reach the descriptor, on every lookup.
            var descriptor = new T().Descriptor;
            var fields = new FieldDescriptor[conditions.Length];
            for (var i = 0; i < conditions.Length; i++)
            {
                fields[i] = FindField(descriptor, conditions[i].Key);
                // A repeated or map field cannot equal a single value. Such a key makes the whole
                // lookup match nothing.
                if (fields[i] == null || fields[i].IsRepeated || fields[i].IsMap)
                {
                    return null;
                }
            }

            return fields;
        }

        private static FieldDescriptor FindField(MessageDescriptor descriptor, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // Tries in order: exact proto name, then exact JSON or property name, then proto or
            // property name ignoring case. The JSON name is never matched ignoring case.
            var field = descriptor.FindFieldByName(key);
            if (field != null)
            {
                return field;
            }

            foreach (var f in descriptor.Fields.InDeclarationOrder())
            {
                if (f.JsonName == key || f.PropertyName == key)
                {
                    return f;
                }
            }

            foreach (var f in descriptor.Fields.InDeclarationOrder())
            {
                if (string.Equals(f.Name, key, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(f.PropertyName, key, StringComparison.OrdinalIgnoreCase))
                {
                    return f;
                }
            }

            return null;
        }

        private static bool Matches(IMessage record, FieldDescriptor[] fields, (string Key, object Value)[] conditions)
        {
            for (var i = 0; i < fields.Length; i++)
            {
                if (!ValueEquals(fields[i].Accessor.GetValue(record), conditions[i].Value))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ValueEquals(object fieldValue, object value)
        {
            if (fieldValue == null || value == null)
            {
                return fieldValue == null && value == null;
            }

            // Enums become their number, so an enum field equals the int 2 when its value is
            // numbered 2.
            if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            if (fieldValue is Enum)
            {
                fieldValue = Convert.ToInt64(fieldValue, CultureInfo.InvariantCulture);
            }

            if (IsNumber(fieldValue) && IsNumber(value))
            {
                // If either side is floating point, both are compared as double. 0.1f becomes
                // 0.100000001490116 and does not equal 0.1.
                if (fieldValue is float || fieldValue is double || value is float || value is double)
                {
                    return Convert.ToDouble(fieldValue, CultureInfo.InvariantCulture) ==
                           Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }

                // Integers are compared as decimal, so int 5 equals long 5, and a ulong above the
                // long range is still compared exactly.
                return Convert.ToDecimal(fieldValue, CultureInfo.InvariantCulture) ==
                       Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }

            // Anything else, such as strings or bools, is compared by invariant text, ordinal:
            // true equals the string "True".
            return string.Equals(Convert.ToString(fieldValue, CultureInfo.InvariantCulture),
                Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is uint || value is ulong || value is short ||
                   value is ushort || value is byte || value is sbyte || value is float || value is double ||
                   value is decimal;
        }
    }
}
