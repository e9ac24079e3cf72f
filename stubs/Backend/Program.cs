// Stand-in for the appliance backend: Backend.exe -port N [-smtpport M] [-device ID=CODE]... ; runs until Ctrl-C.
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
            }
            server.Start();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-smtpport") Console.WriteLine("SMTP receiver on 127.0.0.1:" + server.StartSmtp(int.Parse(args[i + 1])));
            }
            Console.WriteLine("Backend stand-in on http://127.0.0.1:" + port + "/");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
