/*
 * Transport contract: open a URL, send text, close and poll, with events for opening, byte
 * messages with a flag, errors and closure.
 */
using System;

namespace Norrerel.Client.Net
{
    public interface ISocketTransport
    {
        event Action Opened;
        event Action<byte[], bool> Message;
        event Action<string> Error;
        event Action<string> Closed;
        bool IsOpen { get; }
        void Open(string url);
        void SendText(string text);
        void Close();
        void Poll();
    }
}
