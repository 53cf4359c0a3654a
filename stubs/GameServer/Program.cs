// The game server's plain stand-in: `dotnet run --project stubs/GameServer -- --port PORT`.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 18080;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
            }
            Server server = new Server(port);
            server.Start();
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
