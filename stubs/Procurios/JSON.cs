// Stand-in for the Procurios JSON library (Procurios.Public.JSON): only JsonEncode, which
// TwitterConnection calls for TweetMarker updates. The encoding itself is handed on to Newtonsoft.Json.
namespace Procurios.Public
{
    public static class JSON
    {
        public static string JsonEncode(object json)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(json);
        }
    }
}
