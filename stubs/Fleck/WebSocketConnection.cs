// Stand-in for Fleck: a small working replacement of only the members eSign uses; not the library's code.
using System;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        string ClientIpAddress { get; }
        int ClientPort { get; }
        string Origin { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<Exception> OnError { get; set; }
        Action<string> OnMessage { get; set; }
        Action<byte[]> OnBinary { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        Task Send(byte[] message);
        void Close(int code);
    }

    internal class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public string ClientIpAddress { get; set; }
        public int ClientPort { get; set; }
        public string Origin { get; set; }
    }

    // One accepted client; frames go through the websocket-sharp session socket.
    internal class WebSocketConnection : IWebSocketConnection
    {
        private readonly WebSocketSharp.WebSocket socket;

        public WebSocketConnection(WebSocketSharp.WebSocket socket, IWebSocketConnectionInfo info)
        {
            this.socket = socket;
            ConnectionInfo = info;
        }

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = ex => { };
        public Action<string> OnMessage { get; set; } = message => { };
        public Action<byte[]> OnBinary { get; set; } = data => { };
        public IWebSocketConnectionInfo ConnectionInfo { get; private set; }

        // Sends synchronously (frames keep their order and the caller may reuse its buffer afterwards).
        public Task Send(string message)
        {
            return Send(() => socket.Send(message));
        }

        public Task Send(byte[] message)
        {
            return Send(() => socket.Send(message));
        }

        private static Task Send(Action send)
        {
            try
            {
                send();
            }
            catch (InvalidOperationException)
            {
                FleckLog.Write(LogLevel.Warn, "Connection is not open; data not sent.", null);
            }
            // A send on a connection that is not open still gives a completed task in this stub,
            // whereas Fleck's own connection returns a faulted task.
            return Task.CompletedTask;
        }

        public void Close(int code)
        {
            socket.CloseAsync((ushort)code);
        }
    }
}
