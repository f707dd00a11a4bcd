using System;
using Google.Protobuf;

namespace Game.Core.Configs
{
    /// <summary>
    /// Read access to the config tables. A table is the list of records of one record type
    /// (<c>XlsxConvert.Auto.*.*_Record</c>); a record matches a key when its field named by the key
    /// equals the value. Keys are field names as the callers write them (<c>"Id"</c>,
    /// <c>nameof(Rec.GiftId)</c>, <c>Rec.IndexDef.Id</c>).
    /// </summary>
    public interface IConfigReader
    {
        /// <summary>The first record whose field <paramref name="key"/> equals <paramref name="value"/>, or null.</summary>
        T GetRecord<T>(string key, int value) where T : class, IMessage<T>, new();

        /// <summary>The first record matching both keys, or null.</summary>
        T GetRecord<T>(string key1, int value1, string key2, int value2) where T : class, IMessage<T>, new();

        bool TryGetRecord<T>(string key, int value, out T record) where T : class, IMessage<T>, new();

        /// <summary>Same as the int form, for a value of any type (compared as number or as text).</summary>
        bool TryGetRecord<T, TValue>(string key, TValue value, out T record) where T : class, IMessage<T>, new();

        bool TryGetRecord<T>(string key1, int value1, string key2, int value2, out T record)
            where T : class, IMessage<T>, new();

        bool TryGetRecord<T>(string key1, int value1, string key2, int value2, string key3, int value3, out T record)
            where T : class, IMessage<T>, new();

        /// <summary>Calls <paramref name="action"/> for every record of the table, in file order.</summary>
        void TraverseAllRecord<T>(Action<T> action) where T : class, IMessage<T>, new();

        /// <summary>Calls <paramref name="action"/> for every record whose field <paramref name="key"/> equals <paramref name="value"/>.</summary>
        void TraverseRecords<T>(string key, int value, Action<T> action) where T : class, IMessage<T>, new();

        void TraverseRecords<T>(string key1, int value1, string key2, int value2, Action<T> action)
            where T : class, IMessage<T>, new();
    }
}
