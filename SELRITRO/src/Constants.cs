/*
 * Holds the Android and iOS build numbers as publicly writable static strings.
 */
namespace SELRITRO
{
	public static class Constants
	{
	    public static string AndroidBuildNumber = "149";
	    public static string IOSBuildNumber = "1";
	}
}
