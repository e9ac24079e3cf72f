using System;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>One item of an IgnoreAlert's list; the files name no member of it.</summary>
    [Serializable]
    public class IgnoreItem
    {
        public IgnoreItem()
        {
        }
    }
}
