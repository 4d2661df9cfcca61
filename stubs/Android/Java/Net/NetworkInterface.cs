// Stand-in for Java.Net.NetworkInterface of Mono.Android: the host's network interfaces.
using System.Linq;
using Java.Util;

namespace Java.Net
{
	public sealed class NetworkInterface : Java.Lang.Object
	{
		readonly System.Net.NetworkInformation.NetworkInterface _nic;

		NetworkInterface (System.Net.NetworkInformation.NetworkInterface nic) { _nic = nic; }

		public static IEnumeration NetworkInterfaces =>
			new ListEnumeration (System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces ()
				.Select (n => (Java.Lang.Object)new NetworkInterface (n)).ToList ());

		// Null when the interface has no hardware address (as on loopback).
		public byte[] GetHardwareAddress ()
		{
			var bytes = _nic.GetPhysicalAddress ().GetAddressBytes ();
			return bytes.Length == 0 ? null : bytes;
		}
	}
}
