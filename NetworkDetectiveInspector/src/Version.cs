/*
 * Keeps a version string, fixed file paths and on/off switches as public static fields, so any
 * code in the process can read or reassign them, and a change applies process-wide.
 */
namespace NetworkDetectiveInspector
{
    public static class Version
    {
        public static string version = "2024.11.13.01";
        public static bool allowEuroZoning = true;
        public static bool useSdsOverride = false;
        public static bool useDev = false;
        public static bool useStaging = false;

        /// <summary>
        /// Verbatim strings keep each backslash literal; the class stores these paths but never
        /// reads or checks the files.
        /// </summary>
        public static string internalFile = @"c:\galdatec\useinternal.txt";
        public static string supportFile = @"c:\galdatec\usesupport.txt";
        public static string alphaFile = @"c:\galdatec\usealpha.txt";
        public static string betaFile = @"c:\galdatec\usebeta.txt";

        public static string rftdcFile = @"c:\galdatec\userftdc.txt";
        /// <summary>
        /// Nothing in this class sets this flag from rftdcFile.
        /// </summary>
        public static bool useRftdc = false;

        public static string farmReportServerFile = @"c:\galdatec\farm-report-server.txt";
        public static bool isFarmReportServer = false;
        public static bool isBetaFarmReportServer = false;

        public static string gvm10File = @"c:\galdatec\usegvm10.txt";
        public static bool useGvm10 = false;

        /// <summary>
        /// Starts true, like allowEuroZoning; the other switches start false.
        /// </summary>
        public static bool useRegistration = true;
    }
}
