/*
 * Checks how StructIpRange expands a start and end address into address strings, with and without
 * a cap.
 */
using System.Net;
using System.Threading.Tasks;
using NetworkDetectiveHelper.Util;
using Xunit;

namespace Security.Tests.NetworkDetectiveHelper
{
	public class StructIpRangeTests
	{
		[Fact]
		public void UncappedRangeListsEveryAddressAcrossAnOctet()
		{
			var range = new StructIpRange("10.0.0.254", "10.0.1.1");
			Assert.Equal(new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1" }, range.IpRange);
			Assert.False(range.HitMaxIps);
			// A start above the end gives an empty list.
			Assert.Empty(new StructIpRange("10.0.0.2", "10.0.0.1").IpRange);
		}

		[Fact]
		public void CapOfNGivesNAddressesAndHitsOnlyWhenMoreRemain()
		{
			var over = new StructIpRange(IPAddress.Parse("192.168.1.1"), IPAddress.Parse("192.168.1.4"), 3);
			Assert.Equal(new[] { "192.168.1.1", "192.168.1.2", "192.168.1.3" }, over.IpRange);
			// A cap of 3 on four addresses stops at three and sets HitMaxIps; exactly three
			// addresses leave it false.
			Assert.True(over.HitMaxIps);

			var exact = new StructIpRange(IPAddress.Parse("192.168.1.1"), IPAddress.Parse("192.168.1.3"), 3);
			Assert.Equal(3, exact.IpRange.Count);
			Assert.False(exact.HitMaxIps);
		}

		[Fact]
		public async Task RangeEndingAtTheLastAddressStops()
		{
			var uncapped = Task.Run(() => new StructIpRange("255.255.255.254", "255.255.255.255"));
			Assert.Same(uncapped, await Task.WhenAny(uncapped, Task.Delay(10000)));
			Assert.Equal(new[] { "255.255.255.254", "255.255.255.255" }, (await uncapped).IpRange);

			var capped = new StructIpRange(IPAddress.Parse("255.255.255.254"), IPAddress.Parse("255.255.255.255"), 5);
			Assert.Equal(new[] { "255.255.255.254", "255.255.255.255" }, capped.IpRange);
		}
	}
}
