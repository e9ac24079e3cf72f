using System;

namespace UnitrendsUtil
{
    /// <summary>
    /// REST client of a Unitrends backup appliance. Shape only until issue 10.
    /// </summary>
    public class UnitrendsHelper
    {
        public string LastErrorFull = "";
        public object LastJsonObject = null;

        public UnitrendsHelper()
        {
        }

        public UnitrendsHelper(string user, string pwd, string host)
        {
            throw new NotImplementedException("issue 10: UnitrendsHelper");
        }

        public void GetBackups()
        {
            throw new NotImplementedException("issue 10: UnitrendsHelper.GetBackups");
        }

        public void GetRestores()
        {
            throw new NotImplementedException("issue 10: UnitrendsHelper.GetRestores");
        }
    }
}
