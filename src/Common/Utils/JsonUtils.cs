/*
 * Formats a protobuf message as indented JSON: Google.Protobuf's formatter, with default-valued
 * fields included, emits compact JSON that LitJson parses and rewrites with four-space
 * indentation.
 */
using System.Text;
using Google.Protobuf;
using LitJson;

namespace Hotfix.Common.Utils
{
    public static class JsonUtils
    {
        private static readonly Google.Protobuf.JsonFormatter.Settings ProtoJsonFormatterSettings = new(true);
        private static readonly Google.Protobuf.JsonFormatter ProtoJsonFormatter = new(ProtoJsonFormatterSettings);

        public static string PrettyPrint(IMessage data)
        {
            System.Text.StringBuilder stringBuilder = new StringBuilder();

            JsonWriter jsonWriter = new JsonWriter(stringBuilder);
            jsonWriter.PrettyPrint = true;
            jsonWriter.IndentValue = 4;

            JsonMapper.ToJson(JsonMapper.ToObject(ProtoJsonFormatter.Format(data)), jsonWriter);
            return stringBuilder.ToString();
        }
    }
}
