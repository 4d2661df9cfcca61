/*
 * Builds a path inside the app's personal folder, where the action database lives.
 */
using System;
using System.IO;

namespace SELRITRO.Droid.AsyncCom
{
	internal class FileAccessHelper
	{
		public static string GetLocalFilePath(string filename)
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			return Path.Combine(path, filename);
		}
	}
}
