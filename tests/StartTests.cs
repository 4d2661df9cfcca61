using Xunit;

namespace SELRITRO.Tests
{
	// The start as the device does it: the launcher creates the app and its main activity.
	public class StartTests
	{
		[Fact]
		public void WithoutTheServerTheOfflineDialogRetriesAndQuitLeavesTheApp ()
		{
			using var device = new Device (null);
			Assert.Contains ("=== Loading ===", device.Screen);
			Assert.Contains ("buttonYes", device.Screen);

			device.Do ("tap buttonYes");
			Assert.DoesNotContain ("buttonYes", device.Screen);
			device.WaitFor ("buttonYes");

			Assert.Contains ("=== home ===", device.Do ("tap buttonNo"));
		}

		[Fact]
		public void WithTheNetworkOffTheNetworkCheckShowsTheOfflineDialog ()
		{
			using var device = new Device (Server.Trial, network: false);
			Assert.Contains ("=== Loading ===", device.Screen);
			Assert.Contains ("buttonNo", device.Screen);
		}
	}
}
