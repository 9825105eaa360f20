// Stand-in for Microsoft SQL Server (SQL Server can't be had here): a small TDS 7.4 server (the protocol is
// Microsoft's open specification MS-TDS) on 127.0.0.1, backed by SQLite (one file per catalog).
// Usage: SqlServer [--port 14330] [--data DIR] [--user sa] [--password StandIn-Pass1] [--schema FILE]
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        var server = new Server { DataDir = Path.Combine("stubs", "SqlServer", "data"), SchemaPath = Path.Combine(AppContext.BaseDirectory, "schema.sql") };
        int port = 14330;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--data": server.DataDir = args[i + 1]; break;
                case "--user": server.User = args[i + 1]; break;
                case "--password": server.Password = args[i + 1]; break;
                case "--schema": server.SchemaPath = args[i + 1]; break;
                default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
            }
        }
        server.DataDir = Path.GetFullPath(server.DataDir);
        Directory.CreateDirectory(server.DataDir);
        server.Procedures = ProcedureRegistry.Discover();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in: data {server.DataDir}, schema {server.SchemaPath}, {server.Procedures.Names.Count()} procedures/functions");
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var conn = new TdsConnection(client, server);
            new Thread(conn.Run) { IsBackground = true, Name = "tds" }.Start();
        }
    }
}
