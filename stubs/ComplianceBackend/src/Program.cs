using System;
using System.Threading;
using Utility;

namespace ComplianceBackend
{
	internal class Program
	{
		/// <summary>
		/// ComplianceBackend -port P -benchmarks FILE -sharedKey ENCRYPTED -appliances ID[,ID] -results FILE
		/// ComplianceBackend -encrypt SECRET   prints the encrypted form of a shared key, for both sides' settings.
		/// </summary>
		static int Main(string[] args)
		{
			if (MyUtility.ArgHave(args, "-encrypt"))
			{
				Console.WriteLine(EncryptionUtil.Encrypt(MyUtility.ArgGetString(args, "-encrypt", "")));
				return 0;
			}
			Backend backend = new Backend(int.Parse(MyUtility.ArgGetString(args, "-port", "8085")), MyUtility.ArgGetString(args, "-benchmarks", "benchmarks.json"),
				MyUtility.ArgGetString(args, "-sharedKey", ""), MyUtility.ArgGetString(args, "-appliances", ""), MyUtility.ArgGetString(args, "-results", "results.jsonl"));
			backend.Start();
			Console.WriteLine("Compliance backend stand-in listening on 127.0.0.1:" + MyUtility.ArgGetString(args, "-port", "8085"));
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
