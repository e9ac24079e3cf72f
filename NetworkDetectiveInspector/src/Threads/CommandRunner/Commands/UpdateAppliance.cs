using System;
using System.IO;

namespace NetworkDetectiveInspector.Threads.CommandRunner.Commands
{
    /// <summary>
    /// Asks the updater service to update this appliance now: updatenda.txt in its folder (..\updater,
    /// beside restartnda.txt) names the service to update and restart.
    /// </summary>
    static class UpdateAppliance
    {
        public static void Run(Cmd cmd)
        {
            try
            {
                File.WriteAllText("..\\updater\\updatenda.txt", Work.mainServiceName);
                cmd.result = "Update requested.";
            }
            catch (Exception err)
            {
                cmd.errorList.Add(err.Message);
            }
        }
    }
}
