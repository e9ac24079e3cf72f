/*
 * Runs two data collection jobs side by side and packs their results into one zip. Main reads the
 * command-line flags into static fields, starts one background thread for the local collection and
 * one for the security collection, polls until both have ended, then calls BuildPackage. Both
 * threads read those static fields, so they must all be set before either thread starts. The -v
 * and -vf flags only print the version and return before any thread starts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Utility;

namespace fentatro
{
   class Program
   {
        /// <summary>
        /// Static settings that Main fills from the arguments and both collection threads read;
        /// they are not changed after the threads start.
        /// </summary>
        static string cwd = "";
        static string outbase = "";
        static string outdir = "";
        static string comment = "";
        static Thread ldcThread;
        static Thread sdcThread;
        static bool fromPush = false;
        /// <summary>
        /// Stays "quick" unless -deep is given.
        /// </summary>
        static string scanType = "quick";

      static void Main(string[] args)
      {
         cwd = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
         List<string> argsList = MyUtility.DecodeArgs(args);
         if (MyUtility.ArgHave(argsList, "-v"))
         {
            Console.WriteLine("" + NetworkDetective.DataCollection.version);
            return;
         }
         if (MyUtility.ArgHave(argsList, "-vf"))
         {
            Console.WriteLine("version: " + NetworkDetective.DataCollection.version);
            return;
         }
         fromPush = MyUtility.ArgHave(argsList, "-frompush");

         outbase = MyUtility.ArgGetString(argsList, "-outbase", "");
         outdir = MyUtility.ArgGetString(argsList, "-outdir", "");
         if (MyUtility.ArgHave(argsList, "-deep"))
         {
            scanType = "deep";
         }

         // With no -outdir, BuildPackage writes the zip into "output", so that folder is created
         // here.
         if (outdir == "")
         {
            MyUtility.CreateDir("output");
         }

         comment = MyUtility.ArgGetString(argsList, "-comment", comment);

         if (outbase == "")
            outbase = NetworkDetective.DataCollection.GetLocalRunOutbase();

         // Gets the raw args rather than the decoded argsList.
         NetworkDetective.DataCollection.argList = new List<string>(args);

         Console.WriteLine("Local data collection thread started.");
         ldcThread = new Thread(StartLdcCollection);
         // Background threads would be ended when Main returns, which is why Main waits on them
         // below.
         ldcThread.IsBackground = true;
         ldcThread.Start();

         Console.WriteLine("Security data collection thread started.");
         sdcThread = new Thread(StartSdcCollection);
         sdcThread.IsBackground = true;
         sdcThread.Start();

         Console.WriteLine("Waiting on both threads to finish...");
         Thread.Sleep(2000);
         bool ldcDone = false;
         bool sdcDone = false;
         // Polls every 500 ms. Each done flag makes sure a thread's finish message is printed only
         // once.
         while(ldcThread.IsAlive || sdcThread.IsAlive)
         {
            if (!ldcThread.IsAlive && ldcDone == false)
            {
               ldcDone = true;
               Console.WriteLine("Local data collection thread finished.");
               if (sdcDone == false)
                  Console.WriteLine("Waiting on security thread to finish...");
            }

            if (!sdcThread.IsAlive && sdcDone == false)
            {
               sdcDone = true;
               Console.WriteLine("Security data collection thread finished.");
               if (ldcDone == false)
                 Console.WriteLine("Waiting on local data collection thread to finish...");
            }

            Thread.Sleep(500);
         }

         // A thread that ends during the last sleep leaves the loop without its flag set. If both
         // end in the same 500 ms, neither message was printed inside the loop, so both lines here
         // print.
         if (ldcDone == false) Console.WriteLine("Local data collection thread finished.");
         if (sdcDone == false) Console.WriteLine("Security data collection thread finished.");

         BuildPackage();
         Console.WriteLine("Collection finished.");

      }

      static void StartLdcCollection()
      {
         NetworkDetective.DataCollection.RunLocal(cwd,
             "",
             outbase,
             comment,
             false,
             "",
             fromPush,
             false, //intentSentAlready
             false,
             false,
             false,
             false,
             "",
             "",
             scanType,
             false,
             false,
             5,
             null,
             false);
      }

      static void StartSdcCollection()
      {
         List<string> args = new List<string>();
         args.Add("-testports");
         args.Add("-testurls");
         args.Add("-wifi");
         args.Add("-policies");
         args.Add("-screensaver");
         args.Add("-usb");
         args.Add("-nozip");
         // Passes the shared outbase, the same base name BuildPackage uses to find the .sdf file.
         args.Add("-sdfbase");
         args.Add(outbase);
         if (fromPush)
         {
            args.Add("-frompush");
         }

         SecurityDetective.DataCollection.Run(args, cwd);
      }

      /// <summary>
      /// Zips the .cdf, .sdf and .wdf files named from outbase, plus scan-date.txt. For outbase
      /// "run1" and no outdir the zip is "output\run1.zip"; with outdir "D:\res" it is
      /// "D:\res\run1.zip".
      /// </summary>
      static void BuildPackage()
      {
         Console.WriteLine("Generating final collection package.");
         List<string> ziptmpList = new List<string>();
         ziptmpList.Add(outbase + ".cdf");
         ziptmpList.Add(outbase + ".sdf");
         ziptmpList.Add(outbase + ".wdf");
         ziptmpList.Add("scan-date.txt");

         string zipName = "output\\" + outbase + ".zip";
         if (outdir != "")
         {
            zipName = outdir + "\\" + outbase + ".zip";
         }
         Zip.Compress(zipName, ziptmpList, "ziptmp");
      }
   }
}
