// Stand-in for JsonFx (not JsonFx itself): its reader and writer, handing on to System.Text.Json
// with public fields included.
using System.Text;
using System.Text.Json;

namespace JsonFx.Json
{
    public class JsonReader
    {
        private readonly string input;
        public JsonReader(string input) { this.input = input; }
        public T Deserialize<T>() { return JsonSerializer.Deserialize<T>(input, JsonWriter.Options); }
    }

    public class JsonWriter
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        private readonly StringBuilder output;
        public JsonWriter(StringBuilder output) { this.output = output; }
        public void Write(object value) { output.Append(JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), Options)); }
    }
}
