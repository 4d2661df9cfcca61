/*
 * Android binder that hands a bound client the DownloadProxy instance it was constructed with.
 */
using Android.OS;
using SELRITRO.Droid.Utils;

namespace SELRITRO.Droid.Binders
{
	public class DownloadProxyServiceBinder : Binder
	{
        readonly DownloadProxy _proxy;

        public DownloadProxyServiceBinder(DownloadProxy proxy)
        {
            _proxy = proxy;
        }

        public DownloadProxy GetService()
        {
            return _proxy;
        }
    }
}
