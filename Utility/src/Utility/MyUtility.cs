using System;
using System.Collections.Generic;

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

		private static int IndexOfArg(IList<string> args, string flag)
		{
			for (int i = 0; args != null && i < args.Count; i++)
				if (string.Equals(args[i], flag, StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}
	}
}
