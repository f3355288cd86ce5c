// Stand-in for Fleck: a small working replacement of only the members eSign uses; not the library's code.
using System;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    // Listens through websocket-sharp's server; every client of path "/" becomes an IWebSocketConnection.
    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;
        private volatile bool disposed;

        // supportDualStack: websocket-sharp listens on exactly the address given, so it has no effect here.
        public WebSocketServer(string location, bool supportDualStack)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public bool RestartAfterListenError { get; set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.Log.Output = (data, file) =>
            {
                int level = Math.Max(0, Math.Min((int)data.Level - 1, (int)LogLevel.Error));
                FleckLog.Write((LogLevel)level, data.Message, null);
                if (data.Level == WebSocketSharp.LogLevel.Fatal)
                    Task.Delay(1000).ContinueWith(t => RestartIfStopped());
            };
            // websocket-sharp levels are Trace..Fatal, one above Fleck's Debug..Error; Fatal always gets through.
            server.Log.Level = (WebSocketSharp.LogLevel)Math.Min((int)FleckLog.Level + 1, (int)WebSocketSharp.LogLevel.Fatal);
            server.AddWebSocketService<Behavior>("/", () => new Behavior(config));
            server.Start();
        }

        // websocket-sharp stops listening after a fatal accept error; start it again if asked to.
        private void RestartIfStopped()
        {
            while (RestartAfterListenError && !disposed && !server.IsListening)
            {
                FleckLog.Write(LogLevel.Warn, "Listener stopped; restarting it.", null);
                try
                {
                    server.Start();
                }
                catch (Exception ex)
                {
                    FleckLog.Write(LogLevel.Error, "Listener restart failed.", ex);
                }
                if (!server.IsListening)
                    Thread.Sleep(1000);
            }
        }

        public void Dispose()
        {
            disposed = true;
            if (server.IsListening)
                server.Stop();
        }

        // One per client: hands websocket-sharp's events on to the connection's handlers.
        private class Behavior : WebSocketBehavior
        {
            private readonly Action<IWebSocketConnection> config;
            private WebSocketConnection connection;

            public Behavior(Action<IWebSocketConnection> config)
            {
                this.config = config;
            }

            protected override void OnOpen()
            {
                connection = new WebSocketConnection(Context.WebSocket, new WebSocketConnectionInfo
                {
                    ClientIpAddress = Context.UserEndPoint.Address.ToString(),
                    ClientPort = Context.UserEndPoint.Port,
                    Origin = Context.Origin
                });
                config(connection);
                connection.OnOpen();
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                    connection.OnMessage(e.Data);
                else if (e.IsBinary)
                    connection.OnBinary(e.RawData);
            }

            protected override void OnError(ErrorEventArgs e)
            {
                if (connection != null)
                    connection.OnError(e.Exception ?? new Exception(e.Message));
            }

            protected override void OnClose(CloseEventArgs e)
            {
                if (connection != null)
                    connection.OnClose();
            }
        }
    }
}
