// Stand-in for the appliance backend: Backend.exe -port N [-smtpport M] [-device ID=CODE]... [-tlsport N -cert FILE.pfx]
//   [-reportuser USER=PASSWORD]... ; runs until Ctrl-C. With -tlsport it also serves the same services over TLS.
using System;
using System.Threading;

namespace Backend
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 8085;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-port") port = int.Parse(args[i + 1]);
            }
            var server = new BackendServer(port);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-device")
                {
                    string[] d = args[i + 1].Split('=');
                    server.Register(d[0], d.Length > 1 ? d[1] : "");
                }
                if (args[i] == "-reportuser")
                {
                    string[] d = args[i + 1].Split('=');
                    server.ReportUsers[d[0]] = d.Length > 1 ? d[1] : "";
                }
            }
            server.Start();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-smtpport") Console.WriteLine("SMTP receiver on 127.0.0.1:" + server.StartSmtp(int.Parse(args[i + 1])));
            }
            int tls = Array.IndexOf(args, "-tlsport");
            if (tls >= 0)
            {
                server.StartTls(int.Parse(args[tls + 1]), new System.Security.Cryptography.X509Certificates.X509Certificate2(args[Array.IndexOf(args, "-cert") + 1], ""));
                Console.WriteLine("... and over TLS on https://127.0.0.1:" + args[tls + 1] + "/");
            }
            Console.WriteLine("Backend stand-in on http://127.0.0.1:" + port + "/");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
