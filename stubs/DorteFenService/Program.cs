// Stand-in for the DorteFen back end: starts ServiceHost on --port N (5080) with --data DIR (and --spec-ui 0|1).
using System;
using System.IO;
using Microsoft.Extensions.Hosting;

namespace DorteFenService
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 5080, specUi = -1;
            string data = Path.Combine(Path.GetTempPath(), "DorteFenService");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--spec-ui") specUi = int.Parse(args[++i]);
            }
            var app = ServiceHost.Start(port, data);
            if (specUi >= 0) ServiceHost.State.ShowSpecUi = specUi;
            Console.WriteLine("DorteFenService on http://127.0.0.1:" + port + " data " + data);
            app.WaitForShutdown();
        }
    }
}
