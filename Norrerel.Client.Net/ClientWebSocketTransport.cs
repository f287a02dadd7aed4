using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Norrerel.Client.Net
{
    /// A live WebSocket connection to a battle server over `System.Net`'s
    /// managed client, run on the thread pool.
    /// One background task owns the socket and runs the receive loop. Inbound
    /// frames are queued and released in `poll`, keeping every callback on the
    /// game's thread. Outbound sends are chained; a buffer is read when the
    /// socket reports the send done, so nothing may reuse it before the task
    /// finishes (hence the encoded string, which is fresh per message).
    public sealed class ClientWebSocketTransport : ISocketTransport
    {
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        private readonly object sendLock = new object();
        private ClientWebSocket socket;
        private Task sending = Task.CompletedTask;

        public event Action Opened;
        public event Action<byte[], bool> Message;
        public event Action<string> Error;
        public event Action<string> Closed;

        public bool IsOpen => socket != null && socket.State == WebSocketState.Open;

        public void Open(string url)
        {
            var uri = new Uri(url);
            if (uri.Scheme != "ws" && uri.Scheme != "wss")
                throw new ArgumentException("Unsupported protocol: " + uri.Scheme);
            socket = new ClientWebSocket();
            // Run is started without being awaited; it reports everything it does through the
            // inbox, so callers learn of it only through Poll.
            Run(uri);
        }

        private async Task Run(Uri uri)
        {
            string reason = "";
            try
            {
                await socket.ConnectAsync(uri, cancel.Token).ConfigureAwait(false);
                // Queued rather than raised here, because this continuation runs on a pool thread
                // and handlers must run on the game's thread.
                inbox.Enqueue(() => Opened?.Invoke());

                // One buffer is reused for every read, so each read's bytes are copied into the
                // frame stream before the next read.
                var buffer = new byte[16384];
                while (socket.State == WebSocketState.Open)
                {
                    // A frame can span several reads; assemble before deciding,
                    // or a fragment of a snapshot is read as a finished one.
                    WebSocketReceiveResult result;
                    using (var frame = new MemoryStream())
                    {
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token).ConfigureAwait(false);
                            frame.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            reason = result.CloseStatusDescription ?? "";
                            return;
                        }
                        // ToArray copies, so the payload stays valid after the stream is disposed
                        // and the buffer is overwritten.
                        var payload = frame.ToArray();
                        bool binary = result.MessageType == WebSocketMessageType.Binary;
                        inbox.Enqueue(() => Message?.Invoke(payload, binary));
                    }
                }
            }
            catch (Exception e)
            {
                // A cancel from Close is not an error, so it raises only Closed.
                if (!cancel.IsCancellationRequested)
                {
                    string message = e.Message;
                    inbox.Enqueue(() => Error?.Invoke(message));
                }
            }
            finally
            {
                // Closed is always queued last, whether the loop ended by a close frame, an
                // exception or a cancel. The reason is empty unless the server sent a close frame
                // with a description.
                string why = reason;
                inbox.Enqueue(() => Closed?.Invoke(why));
            }
        }

        // Chained: two sends on one WebSocket corrupt the framing.
        public void SendText(string text)
        {
            // Sends made while the socket is not open are dropped without notice.
            if (!IsOpen) return;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // The lock keeps the read and replace of `sending` in one step, so two callers cannot
            // chain onto the same earlier send. Unwrap makes the next send wait for SendAsync
            // itself, not just for its start.
            lock (sendLock)
                sending = sending.ContinueWith(_ =>
                    socket.SendAsync(new ArraySegment<byte>(bytes),
                        WebSocketMessageType.Text, true, cancel.Token),
                    TaskScheduler.Default).Unwrap();
        }

        public void Close()
        {
            // A Close before Open does nothing.
            if (socket == null) return;
            try
            {
                // An open socket is half-closed, and the server's reply ends the receive loop.
                // Otherwise the cancel aborts a pending connect or receive.
                if (socket.State == WebSocketState.Open)
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                else
                    cancel.Cancel();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs the queued callbacks on the caller's thread; items queued while it drains are run
        /// in the same call.
        /// </summary>
        public void Poll()
        {
            while (inbox.TryDequeue(out var result)) result();
        }
    }
}
