namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Tests the SQL collector's wizard settings: ssdc in test mode with the command's flags.
    /// </summary>
    static class SqlWizardSettings
    {
        public static void Run(Cmd cmd)
        {
            NdcWizardSettings.RunTestMode(cmd, "collectors\\sqldc\\ssdc.exe");
        }
    }
}
