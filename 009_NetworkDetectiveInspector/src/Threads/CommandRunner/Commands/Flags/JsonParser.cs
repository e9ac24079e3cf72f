using System;
using System.Collections.Generic;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands.Flags
{
    public interface IFlagParser
    {
        List<Dictionary<string, string>> ParseFlags(string flags);
        IEnumerable<string> DictsToString(List<Dictionary<string, string>> requests);
    }

    /// <summary>
    /// usertask's JSON flag format. Shape only until issue 9.
    /// </summary>
    public class JsonParser : IFlagParser
    {
        public List<Dictionary<string, string>> ParseFlags(string flags)
        {
            throw new NotImplementedException("issue 9: JsonParser.ParseFlags");
        }

        public IEnumerable<string> DictsToString(List<Dictionary<string, string>> requests)
        {
            throw new NotImplementedException("issue 9: JsonParser.DictsToString");
        }
    }
}
