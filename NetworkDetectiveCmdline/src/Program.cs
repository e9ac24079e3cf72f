/*
 * Command-line entry point that sets shared globals from the arguments, then starts exactly one
 * CollectionManager routine, chosen by the first flag that matches.
 */
using System.Linq;
using Utility;
using DataCollectorGuiV2;

namespace NetworkDetectiveCmdline
{
    class Program
    {
        //-pushtool

        // -rdc

        // -computerscanner

        // -detector

        // -getupdates

        
        static void Main(string[] args)
        {
            // This runs before the branch chain, so the globals are set whichever mode is chosen.
            CollectionManager.SetCommonGlobals(args);

            // Flags are checked in this order and the first match wins, so args holding both
            // -detector and -rdc run only the detector path.
            if (MyUtility.ArgHave(args, "-getupdates")) // get windows updates
            {
                CollectionManager.StartGetWindowsUpdates();
            }
            else if (MyUtility.ArgHave(args, "-detector")) // launch from detector
            {
                CollectionManager.StartCollectionsFromCmdLineForDetector(args);
            }
            else if (MyUtility.ArgHave(args, "-pushtool"))  // push tool
            {
                CollectionManager.StartCollectionsFromCmdLineForSpecialCase(args, "pushtool");
            }
            else if (MyUtility.ArgHave(args, "-rdc"))  // rdc
            {
                CollectionManager.StartCollectionsFromCmdLineForSpecialCase(args, "rdc");
            }
            else if (MyUtility.ArgHave(args, "-computerscanner"))  // computer scanner
            {
                CollectionManager.StartCollectionsFromCmdLineForSpecialCase(args, "computerscanner");
            }
            else if (MyUtility.ArgHave(args, "-s") || MyUtility.ArgHave(args, "-scripted"))
            {
                // -s and -scripted both lead to the scripted case.
                CollectionManager.StartCollectionsFromCmdLineForSpecialCase(args, "scripted");
            }
            else // the plain and general case
            {
                // This is reached only when none of the flags above is present.
                CollectionManager.StartCollectionsFromCmdLine(args, false, false);
            }
        }
    }
}
