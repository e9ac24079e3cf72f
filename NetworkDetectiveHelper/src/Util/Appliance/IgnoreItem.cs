using System;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>One item of an IgnoreAlert's list.</summary>
    [Serializable]
    public class IgnoreItem
    {
        public IgnoreItem()
        {
        }
    }
}
