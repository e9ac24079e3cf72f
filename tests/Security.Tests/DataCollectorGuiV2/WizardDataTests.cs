/*
 * Exercises WizardData's static helpers without a form. The first test checks how the
 * skipped-groups message depends on its three arguments. The second writes the runtime settings to
 * a file and reads them back. Each test reruns the static constructor to start from the defaults,
 * and the shared collection keeps other GUI tests from changing these static fields at the same
 * time.
 */
using System.IO;
using DataCollectorGuiV2.Wizard;
using Xunit;

namespace Security.Tests.DataCollectorGuiV2
{
    [Collection("DataCollectorGuiV2")]
    public class WizardDataTests
    {
        [Fact]
        public void SkippedMessageListsOnlyTheAllowedGroups()
        {
            typeof(WizardData).TypeInitializer.Invoke(null, null);
            WizardData.skipDhcp = true;
            WizardData.skipSpeedChecks = true;
            WizardData.skipInternet = true;

            // With every skip flag set, three false arguments still give an empty string; each
            // true argument adds only its own groups.
            Assert.Equal("", WizardData.GetSkippedMsg(false, false, false));
            Assert.Equal("The following will be SKIPPED: DHCP, Internet Trace", WizardData.GetSkippedMsg(true, false, false));
            Assert.Equal("The following will be SKIPPED: Internet Speed Checks", WizardData.GetSkippedMsg(false, true, false));
            Assert.Equal("The following will be SKIPPED: Internet Trace", WizardData.GetSkippedMsg(false, false, true));
        }

        [Fact]
        public void RunFileReadsBackAsWritten()
        {
            typeof(WizardData).TypeInitializer.Invoke(null, null);
            WizardData.ndfChecked = true;
            WizardData.sdfNetChecked = true;
            WizardData.isActiveDirectory = true;
            WizardData.adUser = @"example.test\Administrator";
            WizardData.adPwd = "pw";
            WizardData.adDomain = "dc1";
            WizardData.adScope.Add("ou=Sales,dc=example,dc=test");
            WizardData.scanUser = "extra";
            // A '|' inside a value must read back unchanged.
            WizardData.scanPwd = "x|y";
            WizardData.externalDomains.Add("example.com");
            WizardData.snmpList.Add("private");
            WizardData.snmpTimeoutSeconds = 20;
            WizardData.skipVMware = true;
            WizardData.outdir = "/tmp/out";
            WizardData.outbase = "base";
            string file = Path.Combine(Gui.Temp(), "run.ndp");
            Assert.True(WizardData.SaveRuntimeSettingToFile(file));

            // Resetting between save and load means every asserted value must come from the file.
            typeof(WizardData).TypeInitializer.Invoke(null, null);
            Assert.True(WizardData.LoadRuntimeSettingsFromFile(file));
            Assert.True(WizardData.ndfChecked && WizardData.sdfNetChecked && !WizardData.cdfChecked && !WizardData.sdfChecked);
            Assert.True(WizardData.isActiveDirectory);
            Assert.Equal(@"example.test\Administrator", WizardData.adUser);
            Assert.Equal(new[] { "ou=Sales,dc=example,dc=test" }, WizardData.adScope);
            Assert.Equal("x|y", WizardData.scanPwd);
            Assert.Equal(new[] { "example.com" }, WizardData.externalDomains);
            // 'public' is in the defaults restored before the values were set, so the saved list
            // holds it ahead of the added 'private'.
            Assert.Equal(new[] { "public", "private" }, WizardData.snmpList);
            Assert.Equal(20, WizardData.snmpTimeoutSeconds);
            // skipAd was never set, so reading it back as false shows each flag is stored on its
            // own.
            Assert.True(WizardData.skipVMware && !WizardData.skipAd);
            Assert.Equal("base", WizardData.outbase);
        }
    }
}
