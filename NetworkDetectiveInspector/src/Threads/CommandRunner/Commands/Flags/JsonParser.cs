using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands.Flags
{
    public interface IFlagParser
    {
        List<Dictionary<string, string>> ParseFlags(string flags);
        IEnumerable<string> DictsToString(List<Dictionary<string, string>> requests);
    }

    /// <summary>
    /// usertask's JSON flag format: "-json" followed by one request object or an array of them, each
    /// naming its flags without the dash, e.g. -json [{"task":"getinfo","user":"dom\\u","userpwd":"p","uid":"7"}].
    /// </summary>
    public class JsonParser : IFlagParser
    {
        public List<Dictionary<string, string>> ParseFlags(string flags)
        {
            string json = flags.Substring(flags.IndexOf("-json") + "-json".Length).Trim();
            JToken token = JToken.Parse(json);
            IEnumerable<JToken> items = token is JArray ? token.Children() : new JToken[] { token };
            return items.Select(o => ((JObject)o).Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? "" : p.Value.ToString())).ToList();
        }

        /// <summary>Each request as the legacy entry: "-name value" pairs separated by spaces.</summary>
        public IEnumerable<string> DictsToString(List<Dictionary<string, string>> requests)
        {
            return requests.Select(r => string.Join(" ", r.Select(kv => "-" + kv.Key.TrimStart('-') + " " + kv.Value)));
        }
    }
}
