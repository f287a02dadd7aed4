// Stand-in for the Norrerel game server (the real one is not in this repository): one socket's
// outbound queue - JSON text frames written by the shared Rules.Encode (as the client's Rules.Decode reads them), binary snapshots.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Norrerel.Shared;

namespace Norrerel.GameServer
{
    sealed class Peer
    {
        readonly WebSocket socket;
        readonly Channel<(byte[] Data, bool Binary, string Close)> queue = Channel.CreateUnbounded<(byte[], bool, string)>();

        public bool Closed { get; private set; }

        public Peer(WebSocket socket) { this.socket = socket; }

        public void Send(ServerMessage message)
        {
            if (!Closed) queue.Writer.TryWrite((Encoding.UTF8.GetBytes(Rules.Encode(message)), false, null));
        }

        public void SendBinary(byte[] data)
        {
            if (!Closed) queue.Writer.TryWrite((data, true, null));
        }

        /// <summary>The refusal and every other parting word: bye{reason}, then the close.</summary>
        public void Bye(string reason)
        {
            if (Closed) return;
            Send(new ByeMessage { Reason = reason });
            queue.Writer.TryWrite((null, false, reason));
            Closed = true;
            queue.Writer.TryComplete();
        }

        public void End()
        {
            Closed = true;
            queue.Writer.TryComplete();
        }

        public async Task Pump()
        {
            try
            {
                await foreach (var item in queue.Reader.ReadAllAsync())
                {
                    if (socket.State != WebSocketState.Open) break;
                    if (item.Data == null)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, item.Close, CancellationToken.None);
                        break;
                    }
                    await socket.SendAsync(item.Data, item.Binary ? WebSocketMessageType.Binary : WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (WebSocketException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
