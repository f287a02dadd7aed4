/*
 * Checks the wire format and a Session's protocol handling. A theory round-trips every kind of
 * client message through Rules.Encode and Json.Parse. One test stands up a bare WebSocket peer on
 * an HttpListener and plays the server by hand: it reads the hello, sends welcome, reads a course
 * command, acknowledges it in a snapshot and says bye. The session only advances on Update, so
 * every wait on the peer's tasks is pumped through the session as well.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Norrerel.Client.Net;
using Norrerel.Shared;
using Xunit;

namespace Norrerel.Tests;

public class NetTests
{
    /// <summary>
    /// Every command shares Seq 3 and Tick 17, so the cases differ only in the command body.
    /// </summary>
    static CommandMessage Cmd(Command cmd) => new CommandMessage { Seq = 3, Tick = 17, Cmd = cmd };

    /// <summary>
    /// The cases include ones with optional fields left unset, such as "face none" and "unlock", so
    /// absent values must also survive the round trip.
    /// </summary>
    public static TheoryData<string, ClientMessage> ClientMessages()
    {
        var pilot = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        var details = new AccountDetails { FirstName = "Ada", LastName = "L", BirthDate = "1990-02-03", Email = "a@b.c", Phone = "555" };
        return new TheoryData<string, ClientMessage>
        {
            { "hello password", new HelloMessage { Version = 40, Auth = new CredentialsPassword { Username = "ada", Password = "pw" }, Pilot = pilot, Look = "gold", Release = 40 } },
            { "hello register", new HelloMessage { Version = 40, Auth = new CredentialsRegister { Username = "bo", Password = "pw", Details = details }, Pilot = pilot } },
            { "hello token", new HelloMessage { Version = 40, Auth = new CredentialsToken { Token = "t0k" }, Name = "guest" } },
            { "course", Cmd(new CourseCommand { TargetX = 12.5, TargetZ = -3 }) },
            { "stop", Cmd(new StopCommand()) },
            { "face", Cmd(new FaceCommand { Yaw = 1.25 }) },
            { "face none", Cmd(new FaceCommand()) },
            { "fire", Cmd(new FireCommand { On = true, Burst = 3 }) },
            { "lock", Cmd(new LockCommand { Target = 5, Pilot = true }) },
            { "unlock", Cmd(new LockCommand()) },
            { "cast", Cmd(new CastCommand { Slot = 2, Aim = new CastAim { Id = 9, X = 1, Z = 2 } }) },
            { "depot", Cmd(new DepotCommand { Act = new DepotActionBuyLaser { Tier = 2, Count = 50 } }) },
            { "group", Cmd(new GroupCommand { Act = new GroupActionPing { X = 1.5, Z = -2 } }) },
            { "group invite", Cmd(new GroupCommand { Act = new GroupActionInvite { Name = "bo" } }) },
            { "drill", Cmd(new DrillCommand { Act = new DrillActionStart { Respawn = true, Entries = { new DrillEntry { Id = "x", Count = 2, Level = 3 } }, Pilot = new RivalPilot { Level = 4, Weapon = 1, Kit = 2 } } }) },
            { "drill stop", Cmd(new DrillCommand { Act = new DrillActionStop() }) },
            { "look", new LookMessage { Look = "gold" } },
            { "board", new BoardRequestMessage { Kind = "pvp" } },
            { "clan", new ClanMessage { Act = new ClanAction { Do = "join", Clan = "c1" } } },
            { "bazaar", new BazaarRequestMessage() },
            { "ping", new PingMessage { Sent = 1234.5 } },
        };
    }

    [Theory]
    [MemberData(nameof(ClientMessages))]
    public void EncodedClientMessagesReadBackThroughMessageReader(string kind, ClientMessage message)
    {
        // Comparing the Stringify output of both sides makes any field the encoder drops or the
        // parser alters show up as a string difference. The kind labels which case failed when
        // parsing yields null.
        ClientMessage read = Json.Parse<ClientMessage>(Rules.Encode(message));
        Assert.True(read != null, kind);
        Assert.Equal(Json.Stringify(message), Json.Stringify(read));
    }

    [Fact]
    public async Task SessionSignsInReconcilesAndHearsBye()
    {
        // Binding port 0 lets the OS choose a free loopback port. The listener is stopped so
        // HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();

        var pilot = new PilotChoice { Race = Rules.Races[0], ShipClass = Rules.ShipClasses[0] };
        var session = new Session($"ws://127.0.0.1:{port}/play", Rules.HullFor(pilot.Race, pilot.ShipClass),
            new MemorySessionStore(), () => new NativeWebSocketTransport());
        bool signedIn = false;
        string closed = null;
        session.SignedIn += () => signedIn = true;
        session.Events.Closed += reason => closed = reason;
        session.Look = () => "gold";
        session.Start();
        Assert.True(session.SubmitPassword("ada", "pw", false));

        // The peer's accept and receive tasks complete only if the session sends. So waits pump
        // Update up to 1000 times with 5 ms sleeps instead of blocking.
        void PumpUntil(Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++) { session.Update(); Thread.Sleep(5); }
        }
        T Pump<T>(Task<T> task)
        {
            PumpUntil(() => task.IsCompleted);
            return task.Result;
        }
        var peer = Pump(Task.Run(async () => (await (await http.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket));
        Task Say(string json) => peer.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, default);
        // Each ReceiveAsync is read as one whole message of at most 4096 bytes. Ping messages from
        // the session are skipped so the caller sees the next real message.
        object Hear()
        {
            var buffer = new byte[4096];
            object message;
            do message = Rules.Decode(Encoding.UTF8.GetString(buffer, 0, Pump(peer.ReceiveAsync(new ArraySegment<byte>(buffer), default)).Count));
            while (message is PingMessage);
            return message;
        }

        var hello = Assert.IsType<HelloMessage>(Hear());
        Assert.Equal(Rules.ProtocolVersion, hello.Version);
        var auth = Assert.IsType<CredentialsPassword>(hello.Auth);
        Assert.Equal(("ada", "pw"), (auth.Username, auth.Password));
        Assert.Equal("gold", hello.Look);

        // The welcome assigns id 7 at tick 100, using the pilot's own race, class and the home
        // sector. That lets the session reach the In state.
        await Say($"{{\"t\":\"welcome\",\"you\":7,\"tick\":100,\"token\":\"tok\",\"race\":\"{pilot.Race}\",\"shipClass\":\"{pilot.ShipClass}\",\"sector\":\"{Rules.HomeSector.Id}\",\"players\":[{{\"id\":7,\"name\":\"ada\",\"ship\":\"s\"}}]}}");
        PumpUntil(() => signedIn);
        Assert.Equal(SessionState.In, session.State);

        // A course, predicted one tick; the snapshot acknowledging it drops it from the replay,
        // so the ship sits exactly where the server has it (replayed, it would move off).
        Link link = session.Link;
        // The ship is recorded for one tick after the course intent, so the link holds a predicted
        // input to replay.
        ShipState ship = Rules.CreateShipState(0, 0, 0);
        Rules.SetMoveTarget(ship, 30, 0, link.PlayerBounds);
        link.SyncIntent(ship, null, false, null, null, false);
        link.RecordTick(ship, null);
        var cmd = Assert.IsType<CommandMessage>(Hear());
        Assert.IsType<CourseCommand>(cmd.Cmd);

        // The ack carries the course command's Seq and the server position 40, -20. Once
        // acknowledged, nothing is left to replay on top of it.
        await Say($"{{\"t\":\"snap\",\"tick\":100,\"mob\":1,\"ack\":{cmd.Seq},\"ships\":[{{\"id\":7,\"x\":40,\"z\":-20}}]}}");
        // TakeCorrection returning true is the signal that the snapshot has been applied to the
        // ship.
        PumpUntil(() => link.TakeCorrection(ship));
        Assert.Equal((40.0, -20.0), (ship.X, ship.Z));

        // The bye reason is expected as the Closed reason even after the peer closes its output.
        await Say("{\"t\":\"bye\",\"reason\":\"signed in elsewhere\"}");
        await peer.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
        PumpUntil(() => closed != null);
        Assert.Equal("signed in elsewhere", closed);
    }
}
