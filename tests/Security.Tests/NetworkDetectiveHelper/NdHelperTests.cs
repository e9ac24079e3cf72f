/*
 * Checks that TranslatePushScanFlags rewrites a push scan's flag list in place.
 */
using System.Collections.Generic;
using NetworkDetectiveHelper;
using Xunit;

namespace Security.Tests.NetworkDetectiveHelper
{
	public class NdHelperTests
	{
		[Fact]
		public void PushFlagsLoseTheDispatchersTargetsAndCredentialsAndGdprBecomesPii()
		{
			// The target, credential and wmicred flags are dropped together with their values, the
			// empty entry is dropped, and -gdprdeep becomes -pii followed by deep; -gdprquick
			// becomes -pii alone.
			var flags = new List<string>("-computers|127.0.0.1,10.0.0.9|-credsuser|CORP\\scan|-credsepwd|QUJD|-security||-wmicred|u=p|-gdprdeep|-excludeips|10.0.0.9|-hipaadeep|-computer|-security".Split('|'));
			NdHelper.TranslatePushScanFlags(flags);
			Assert.Equal(new[] { "-security", "-pii", "deep", "-excludeips", "10.0.0.9", "-hipaadeep", "-computer", "-security" }, flags);

			flags = new List<string>() { "-gdprquick", "-skipscanhost" };
			NdHelper.TranslatePushScanFlags(flags);
			Assert.Equal(new[] { "-pii", "-skipscanhost" }, flags);
		}
	}
}
