// Stand-in for Prime31's JSON helper: dictionaryFromJson, handed on to System.Text.Json (through the MiniJSON stand-in).
using System.Collections.Generic;

namespace Prime31
{
    public static class JsonExtensions
    {
        public static Dictionary<string, object> dictionaryFromJson(this string json)
        {
            return Facebook.MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        }
    }
}
