/*
 * Forwards Debug output to one connected WebSocket client through an Alchemy WebSocketServer.
 * Initialize must run first: it sets the address, port and connect/disconnect callbacks, starts
 * the server, and only then adds this listener to Debug.Listeners. After that, each Debug write
 * reaches Write or WriteLine and goes to the current connection. The DEBUG define keeps this
 * file's Debug calls compiled in any build.
 */
#define DEBUG

using System;
using System.Net;
using Alchemy;
using Alchemy.Classes;


namespace System.Diagnostics
{
    public class WebSocketTraceListener : TraceListener
    {
        WebSocketServer server = new WebSocketServer();
        /// <summary>
        /// Holds at most one client and is null while none is connected, so writes made then are
        /// dropped.
        /// </summary>
        UserContext connection = null;

        public void Initialize(IPAddress ip, int port)
        {
            try
            {
                server.ListenAddress = ip;
                server.Port = port;
                server.OnConnect = OnConnect;
                server.OnDisconnect = OnDisconnect;

                server.Start();
                // Added only after Start returns, so if Start throws, the failure message reaches
                // other listeners but not this one.
                Debug.Listeners.Add(this);

                Debug.WriteLine("WebSocket Trace Listener: Started correctly.");
            }
            catch (Exception)
            {
                Debug.WriteLine("WebSocket Trace Listener: An error ocurred when the application tried to start");
            }
        }

        public override void Write(string message)
        {
            connection?.Send(message);
        }


        public override void WriteLine(string message)
        {
            connection?.Send(message);
        }

        private void OnConnect(UserContext context)
        {
            // When a new client arrives while another is held, the server is restarted before the
            // new context is kept.
            if (connection != null)
                server.Restart();
            connection = context;
        }

        private void OnDisconnect(UserContext context)
        {
            connection = null;
        }
    }
    
}
