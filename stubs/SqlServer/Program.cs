// Stand-in for Microsoft SQL Server, for running the library on Linux, where SQL Server cannot
// be had. It listens on 127.0.0.1 and speaks TDS 7.4 as far as Microsoft.Data.SqlClient needs it
// (PRELOGIN, LOGIN7 with a SQL login, SQL batches, RPC sp_executesql, transaction manager
// requests, attention, MARS session framing). Every statement is handed to SQLite through
// Microsoft.Data.Sqlite after a few T-SQL forms are mapped; results and errors come from SQLite.
// Each database is one SQLite file <folder>/<name>.db; an empty file is an empty database.
//
// Command line:
//   dotnet run --project stubs/SqlServer -- <port> <folder> <login> <password>
//     port      TCP port on 127.0.0.1 to listen on
//     folder    folder that holds the database files (<name>.db); created when missing
//     login     the one SQL login that is accepted
//     password  its password
// When it is ready it prints "SqlServer stand-in ready on 127.0.0.1:<port>" on standard output.

using System.Net;
using System.Net.Sockets;

namespace DORNEFEN.Stubs.SqlServer
{
    public class ServerOptions
    {
        public string Folder { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> <folder> <login> <password>");
                return 2;
            }

            var options = new ServerOptions
            {
                Folder = Path.GetFullPath(args[1]),
                Login = args[2],
                Password = args[3]
            };
            Directory.CreateDirectory(options.Folder);

            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("SqlServer stand-in ready on 127.0.0.1:" + port + ", databases in " + options.Folder);

            int spid = 51;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var connection = new TdsConnection(client, options, (ushort)Interlocked.Increment(ref spid));
                var thread = new Thread(connection.Run) { IsBackground = true };
                thread.Start();
            }
        }
    }
}
