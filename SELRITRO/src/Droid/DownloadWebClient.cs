/*
 * Extends WebClient so its requests accept gzip or deflate compressed responses and carry an app
 * user agent that includes the Android build number.
 */
using System;
using System.Net;

namespace SELRITRO.Droid
{
	public class DownloadWebClient : WebClient
	{
		protected override WebRequest GetWebRequest(Uri address)
		{
			HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
            
            // Any exception while setting these is swallowed, and the request is still returned.
            try 
            {
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.UserAgent = string.Format("WelveVia Android/1.3 ({0})", Constants.AndroidBuildNumber);
            }
            catch (Exception)
            {

            }
		    
			return request;
		}
	}
}
