using System;

namespace NetworkDetectiveInspector.Abds
{
    /// <summary>
    /// Merges ABDS results into a scan's NDF. Shape only until issue 10.
    /// </summary>
    public class AbdsMergeEngine
    {
        public void MergeFromString(string ndfPath, string json, string tmpDir, bool deleteTmp)
        {
            throw new NotImplementedException("issue 10: AbdsMergeEngine.MergeFromString");
        }

        public void MergeFromFile(string ndfPath, string jsonFile, string tmpDir, bool deleteTmp)
        {
            throw new NotImplementedException("issue 10: AbdsMergeEngine.MergeFromFile");
        }
    }
}
