using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Utility
{
	public static partial class MyUtility
	{
		/// <summary>True when the flag stands among the arguments (exact match, case aside).</summary>
		public static bool ArgHave(IList<string> args, string flag)
		{
			return IndexOfArg(args, flag) >= 0;
		}

		/// <summary>The argument after the flag, or def when the flag or its value is missing.</summary>
		public static string ArgGetString(IList<string> args, string flag, string def)
		{
			int i = IndexOfArg(args, flag);
			return i >= 0 && i + 1 < args.Count ? args[i + 1] : def;
		}

		/// <summary>The arguments with percent-escapes (%20, %22, ...) decoded, as a list.</summary>
		public static List<string> DecodeArgs(string[] args)
		{
			List<string> list = new List<string>();
			foreach (string arg in args)
				list.Add(Uri.UnescapeDataString(arg));
			return list;
		}

		/// <summary>Creates the folder, then waits up to waitMs until it is seen.</summary>
		public static void CreateDir(string path, int waitMs = 0)
		{
			path = Log.LocalPath(path);
			Directory.CreateDirectory(path);
			for (int waited = 0; waited < waitMs && !Directory.Exists(path); waited += 100)
				Thread.Sleep(100);
		}

		private static int IndexOfArg(IList<string> args, string flag)
		{
			for (int i = 0; args != null && i < args.Count; i++)
				if (string.Equals(args[i], flag, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}
	}
}
