// Stand-in for the Norrerel game server (the real one is not in this repository): the host part -
// loopback HTTP with /health and the WebSocket at /play, and the console's `restart`.
using System;
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Norrerel.Shared;

namespace Norrerel.GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            string admin = null, grant = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--admin") admin = args[i + 1];
                else if (args[i] == "--grant") grant = args[i + 1];
            }

            var world = new World(admin, grant);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.UseWebSockets();
            app.MapGet("/health", () => Results.Text(
                "{\"protocol\":" + JsNumbers.Str(Rules.ProtocolVersion) + ",\"release\":" + JsNumbers.Str(Rules.ProtocolVersion) + "}",
                "application/json"));
            app.Map("/play", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
                using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
                await world.Serve(socket);
            });

            var ticker = new Thread(world.Run) { IsBackground = true, Name = "tick" };
            ticker.Start();
            var console = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0 && words[0] == "restart") world.Restart(words.Length > 1 ? double.Parse(words[1], CultureInfo.InvariantCulture) : 10);
                }
            }) { IsBackground = true, Name = "console" };
            console.Start();

            Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + " (/health, ws /play)");
            app.Run();
        }
    }
}
