// Stand-in for SQL Server: listens on 127.0.0.1:<port> and keeps one SQLite file per database in <dataFolder>.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServer <port> <dataFolder>");
                return 2;
            }
            Db.Folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(Db.Folder);
            // Binds only the loopback address, so other machines cannot connect, while SQL
            // Server's listen addresses are configurable.
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + Db.Folder);
            while (true)
            {
                var c = l.AcceptTcpClient();
                c.NoDelay = true;
                new Thread(() => { using (c) new TdsConn(c).Run(); }) { IsBackground = true }.Start();
            }
        }
    }
}
