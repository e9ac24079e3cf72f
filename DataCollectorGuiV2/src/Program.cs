using System;
using System.Windows.Forms;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2
{
    static class Program
    {
        /// <summary>
        /// The one argument chooses the product the wizard serves: -bdr, -pci, -hipaa, -gdpr, -cm,
        /// -cmgrc, -auditgurugdpr, or the pre-scan analyzer -analyzer (-cmanalyzer for CM); none is the standard data collector.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string product = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            MainForm.forBdr = product == "-bdr";
            MainForm.forPci = product == "-pci";
            MainForm.forHipaa = product == "-hipaa";
            MainForm.forCmAnalyzer = product == "-cmanalyzer";
            MainForm.forAnalyzer = product == "-analyzer" || MainForm.forCmAnalyzer;
            switch (product)
            {
                case "-bdr": MainForm.collectionType = CollectionType.COLLECTION_TYPE_BDR; break;
                case "-pci": MainForm.collectionType = CollectionType.COLLECTION_TYPE_PCI; break;
                case "-hipaa": MainForm.collectionType = CollectionType.COLLECTION_TYPE_HIPAA; break;
                case "-gdpr": MainForm.collectionType = CollectionType.COLLECTION_TYPE_GDPR; break;
                case "-cm": MainForm.collectionType = CollectionType.COLLECTION_TYPE_AUDIT_GURU; break;
                case "-cmgrc": MainForm.collectionType = CollectionType.COLLECTION_TYPE_CM_GRC; break;
                case "-auditgurugdpr": MainForm.collectionType = CollectionType.COLLECTION_TYPE_AUDIT_GURU_GDPR; break;
                default: MainForm.collectionType = CollectionType.COLLECTION_TYPE_STANDARD; break;
            }
            // HIPAA and PCI assessments run without the internet speed checks; Advanced Options
            // shows that option locked.
            WizardData.skipSpeedChecks = MainForm.forHipaa || MainForm.forPci;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
