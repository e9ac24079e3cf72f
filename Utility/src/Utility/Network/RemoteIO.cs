using System;

namespace Utility.Network
{
	/// <summary>
	/// Copies files to a UNC share with credentials. Shape only until issue 12.
	/// </summary>
	public static class RemoteIO
	{
		public static void CopyFile(string file, string uncShare, string newFolderName, string destName, string user, string pwd)
		{
			throw new NotImplementedException("issue 12: RemoteIO.CopyFile");
		}
	}
}
