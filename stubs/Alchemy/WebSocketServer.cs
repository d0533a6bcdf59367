// Stand-in for the Alchemy WebSockets server.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Alchemy.Classes;

namespace Alchemy
{
    public class WebSocketServer
    {
        public IPAddress ListenAddress;
        public int Port;
        public Action<UserContext> OnConnect, OnDisconnect;
        TcpListener listener;
        CancellationTokenSource clients;

        public void Start()
        {
            listener = new TcpListener(ListenAddress, Port);
            listener.Start();
            clients = new CancellationTokenSource();
            ThreadPool.QueueUserWorkItem(_ => Accept());
        }

        public void Restart()
        {
            listener.Stop();
            clients.Cancel();
            Start();
        }

        async void Accept()
        {
            try
            {
                var stream = (await listener.AcceptTcpClientAsync()).GetStream();
                Accept();
                string line, accept = null;
                for (var reader = new StreamReader(stream); (line = reader.ReadLine()) != "";)
                    if (line.ToLower().StartsWith("sec-websocket-key:"))
                        accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(line.Substring(18).Trim() + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var context = new UserContext { Socket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.Zero) };
                OnConnect(context);
                var token = clients.Token;
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(answer, 0, answer.Length);
                // Incoming messages are read and dropped here; this stub has no OnReceive
                // callback, unlike Alchemy, which passes them to one.
                while ((await context.Socket.ReceiveAsync(new ArraySegment<byte>(new byte[4096]), token)).MessageType != WebSocketMessageType.Close) { }
                OnDisconnect(context);
                await context.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
            }
            catch (Exception) { }
        }
    }
}

namespace Alchemy.Classes
{
    public class UserContext
    {
        internal WebSocket Socket;

        public void Send(string data)
        {
            try { Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(data)), WebSocketMessageType.Text, true, default).Wait(); }
            catch (Exception) { }
        }
    }
}
