// Stand-in for the NativeWebSocket package (not served by a registry): the members the client
// calls, handed on to System.Net.WebSockets.ClientWebSocket. Events are queued and delivered by
// DispatchMessageQueue on the caller's thread; text and binary frames both arrive as bytes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    /// <summary>
    /// Only three close codes are named here, while the package's enum names more, such as 1001 for
    /// going away. A close status outside these three still casts through as its bare number, and a
    /// close with no status reads as Abnormal.
    /// </summary>
    public enum WebSocketCloseCode { NotSet = 0, Normal = 1000, Abnormal = 1006 }

    public class WebSocket
    {
        private readonly Uri uri;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public event Action OnOpen;
        public event Action<byte[]> OnMessage;
        public event Action<string> OnError;
        public event Action<WebSocketCloseCode> OnClose;

        public WebSocket(string url)
        {
            uri = new Uri(url);
        }

        public WebSocketState State
        {
            get
            {
                switch (socket.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    default: return WebSocketState.Closed;
                }
            }
        }

        /// <summary>Connects, then receives until the socket closes; the task ends with the connection.</summary>
        public async Task Connect()
        {
            try
            {
                await socket.ConnectAsync(uri, cancel.Token).ConfigureAwait(false);
                queue.Enqueue(() => OnOpen?.Invoke());
                var buffer = new byte[16384];
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    using (var frame = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token).ConfigureAwait(false);
                            frame.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                            break;
                        }
                        byte[] data = frame.ToArray();
                        queue.Enqueue(() => OnMessage?.Invoke(data));
                    }
                }
            }
            catch (Exception e)
            {
                if (!cancel.IsCancellationRequested) queue.Enqueue(() => OnError?.Invoke(e.Message));
            }
            WebSocketCloseCode code = socket.CloseStatus.HasValue ? (WebSocketCloseCode)(int)socket.CloseStatus.Value : WebSocketCloseCode.Abnormal;
            queue.Enqueue(() => OnClose?.Invoke(code));
        }

        public async Task SendText(string message)
        {
            await sending.WaitAsync().ConfigureAwait(false);
            try { await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, cancel.Token).ConfigureAwait(false); }
            finally { sending.Release(); }
        }

        public void CancelConnection()
        {
            cancel.Cancel();
        }

        public async Task Close()
        {
            if (State == WebSocketState.Open)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
        }

        public void DispatchMessageQueue()
        {
            while (queue.TryDequeue(out Action action)) action();
        }
    }
}
