using System;
using System.Collections.Concurrent;
using NativeWebSocket;
using Norrerel.Shared;
using Js = Norrerel.Shared.JsNumbers;

namespace Norrerel.Client.Net
{
    /// <summary>
    /// ISocketTransport over NativeWebSocket.
    ///
    /// Each message is delivered as bytes together with a flag that is true when it is not a JSON
    /// object: protocol messages are UTF-8 JSON objects, anything else is binary.
    /// </summary>
    public sealed class NativeWebSocketTransport : ISocketTransport
    {
        public event Action Opened;
        public event Action<byte[], bool> Message;
        public event Action<string> Error;
        public event Action<string> Closed;

        private WebSocket socket;
        /// <summary>
        /// Socket callbacks may enqueue from another thread while Poll drains on the frame loop, so
        /// the queue must be concurrent.
        /// </summary>
        private readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        /// <summary>
        /// Reset at Open and on every Poll; Receive measures the time since the last poll against
        /// this.
        /// </summary>
        private double polledAt;

        public bool IsOpen
        {
            get
            {
                if (socket == null) return false;
                // A state read that throws counts as not open.
                try { return socket.State == WebSocketState.Open; }
                catch (Exception) { return false; }
            }
        }

        public void Open(string url)
        {
            socket = new WebSocket(url);
            // Counting from the open means messages that arrive before the first Poll are not
            // judged unread.
            polledAt = Js.PerformanceNow();

            // These may run off the frame loop; the link's handlers mutate in-game state, so
            // they are deferred to Poll(), on the frame loop.
            socket.OnOpen += () =>
            {
                if (!abandoned) inbox.Enqueue(() => { if (Opened != null) Opened(); });
            };
            socket.OnMessage += Receive;
            socket.OnError += message =>
            {
                if (!abandoned) inbox.Enqueue(() => { if (Error != null) Error(message ?? ""); });
            };
            socket.OnClose += code =>
            {
                if (!abandoned) inbox.Enqueue(() => { if (Closed != null) Closed(""); });
            };

            // A connect that throws outright is reported as an error followed by a close. The task
            // itself is not awaited, so a fault in it is logged here rather than lost.
            System.Threading.Tasks.Task connect;
            try { connect = socket.Connect(); }
            catch (Exception error)
            {
                // The error is queued before the close, so handlers see them in that order on the
                // next Poll.
                inbox.Enqueue(() => { if (Error != null) Error(error.Message); });
                inbox.Enqueue(() => { if (Closed != null) Closed(""); });
                return;
            }
            connect.ContinueWith(task =>
            {
                NetLog.Warn("socket task faulted: " + (task.Exception != null ? task.Exception.GetBaseException().Message : ""));
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        public void SendText(string text)
        {
            if (!IsOpen) return;
            try { socket.SendText(text); }
            catch (Exception error) { NetLog.Warn("send failed: " + error.Message); }
        }

        public void Close()
        {
            if (socket == null) return;
            var s = socket;
            try { s.CancelConnection(); s.Close(); }
            catch (Exception) { /* already down */ }
        }

        /// <summary>Runs on the frame loop: dispatches the library's queue, then the deferred
        /// events.</summary>
        public void Poll()
        {
            polledAt = Js.PerformanceNow();
            // The library's queue is dispatched first, so messages it raises through Receive are
            // queued and delivered by the loop below in the same Poll.
            if (socket != null) socket.DispatchMessageQueue();
            Action action;
            while (inbox.TryDequeue(out action)) action();
        }

        /// <summary>How long the transport may go without polling before anything that arrives is discarded unread.</summary>
        public const double UnreadLimitMs = 60000.0;

        private void Receive(byte[] data)
        {
            if (abandoned) return;
            // For example, a message 59 s after the last poll is still queued; one at 61 s
            // abandons the transport.
            if (Js.PerformanceNow() - polledAt < UnreadLimitMs)
            {
                inbox.Enqueue(() => Deliver(data));
                return;
            }
            // Set before draining so callbacks racing on other threads stop enqueueing. The drain
            // drops unread messages, and only this close is left.
            abandoned = true;
            Action stale;
            while (inbox.TryDequeue(out stale)) { }
            inbox.Enqueue(() => { if (Closed != null) Closed("unread in the background"); });
            // Any OnClose this raises is ignored because abandoned is set, so Closed fires once.
            Close();
        }

        private void Deliver(byte[] data)
        {
            // Null or empty data is dropped, which keeps data[0] in range.
            if (data == null || data.Length == 0) return;

            // Every protocol message is one UTF-8 JSON object. Anything starting with another byte
            // is binary.
            if (Message != null) Message(data, data[0] != JsonObjectStart);
        }

        /// <summary>A protocol message is a UTF-8 JSON object, which opens with this byte.</summary>
        private const byte JsonObjectStart = (byte)'{';

        /// <summary>
        /// Volatile because socket callbacks read it off the frame loop.
        /// </summary>
        private volatile bool abandoned;
    }
}
