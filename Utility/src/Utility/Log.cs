using System;
using System.IO;
using System.Linq;

namespace Utility
{
	/// <summary>
	/// A program's debug log: timestamped lines appended to dir\fileName. Open moves the last run's
	/// file into PreviousDirectory and keeps LogsToKeep of them there. Several threads may write to
	/// one log.
	/// </summary>
	public class Log
	{
		private static readonly object writeLock = new object();
		private readonly string dir;
		private readonly string fileName;

		public string PreviousDirectory { get; set; }
		public int LogsToKeep { get; set; } = 10;

		public Log(string dir, string fileName)
		{
			this.dir = LocalPath(dir);
			this.fileName = fileName;
		}

		public Log(string file) : this(Path.GetDirectoryName(LocalPath(file)), Path.GetFileName(LocalPath(file)))
		{
		}

		public string FullPath
		{
			get { return Path.Combine(dir == "" ? "." : dir, fileName); }
		}

		public void Open()
		{
			lock (writeLock)
			{
				try
				{
					if (dir != "") Directory.CreateDirectory(dir);
					if (string.IsNullOrEmpty(PreviousDirectory) || !File.Exists(FullPath)) return;
					string prev = LocalPath(PreviousDirectory);
					Directory.CreateDirectory(prev);
					string name = Path.GetFileNameWithoutExtension(fileName);
					string ext = Path.GetExtension(fileName);
					File.Move(FullPath, Path.Combine(prev, name + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ext));
					var old = new DirectoryInfo(prev).GetFiles(name + "-*" + ext).OrderByDescending(f => f.Name).Skip(Math.Max(LogsToKeep, 0));
					foreach (var f in old)
					{
						f.Delete();
					}
				}
				catch { }
			}
		}

		public void Write(string msg)
		{
			Write(msg, 0, true, true);
		}

		public void Write(string msg, int indent, bool timestamp, bool newLine)
		{
			string line = (timestamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " : "") + new string(' ', Math.Max(indent, 0)) + msg + (newLine ? Environment.NewLine : "");
			lock (writeLock)
			{
				try
				{
					if (dir != "") Directory.CreateDirectory(dir);
					File.AppendAllText(FullPath, line);
				}
				catch { }
			}
		}

		/// <summary>The first commit's paths use backslashes; off Windows they become the system's separator.</summary>
		internal static string LocalPath(string path)
		{
			return Path.DirectorySeparatorChar == '\\' || path == null ? path : path.Replace('\\', Path.DirectorySeparatorChar);
		}
	}
}
