using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Utility.Network
{
	/// <summary>
	/// Copies files to a UNC share, connecting to it with the given credentials first.
	/// </summary>
	public static class RemoteIO
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private class NetResource
		{
			public int Scope = 0;
			public int Type = 1; // RESOURCETYPE_DISK
			public int DisplayType = 0;
			public int Usage = 0;
			public string LocalName = null;
			public string RemoteName;
			public string Comment = null;
			public string Provider = null;
		}

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetCancelConnection2(string name, int flags, bool force);

		/// <summary>
		/// Copies file to uncShare\newFolderName\destName (newFolderName "" = the share itself), overwriting.
		/// With a user, the share is connected with those credentials for the copy (Windows networking).
		/// </summary>
		public static void CopyFile(string file, string uncShare, string newFolderName, string destName, string user, string pwd)
		{
			bool connected = false;
			if (!string.IsNullOrEmpty(user) && Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				int err = WNetAddConnection2(new NetResource() { RemoteName = uncShare.TrimEnd('\\') }, pwd, user, 0);
				if (err != 0 && err != 1219) // 1219: already connected with other credentials
					throw new IOException("Could not connect to " + uncShare + " as " + user + " (error " + err + ").");
				connected = err == 0;
			}
			try
			{
				string dir = string.IsNullOrEmpty(newFolderName) ? uncShare : Path.Combine(uncShare, newFolderName);
				Directory.CreateDirectory(Log.LocalPath(dir));
				File.Copy(Log.LocalPath(file), Log.LocalPath(Path.Combine(dir, destName)), true);
			}
			finally
			{
				if (connected)
					WNetCancelConnection2(uncShare.TrimEnd('\\'), 0, true);
			}
		}
	}
}
