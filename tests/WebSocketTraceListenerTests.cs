/*
 * Tests a trace listener that forwards Debug output to a WebSocket client: each test starts one on
 * a free loopback port, connects ClientWebSocket clients, writes through Debug and reads the text
 * frames back. The tests remove the listener from the shared Debug.Listeners collection at the
 * end, so later tests' output does not reach a listener left over from an earlier test.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Xunit;

public class WebSocketTraceListenerTests
{
    static WebSocketTraceListener Start(out int port)
    {
        // Binding port 0 lets the OS choose a free port; stopping afterwards releases it so
        // Initialize can bind that same port.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        var listener = new WebSocketTraceListener();
        listener.Initialize(IPAddress.Loopback, port);
        return listener;
    }

    static async Task<ClientWebSocket> Connect(int port)
    {
        var client = new ClientWebSocket();
        await client.ConnectAsync(new Uri("ws://127.0.0.1:" + port), default);
        return client;
    }

    static async Task<string> Receive(ClientWebSocket client)
    {
        // One ReceiveAsync of at most 100 bytes is enough for the short messages here; a longer
        // message would come back only in part.
        var buffer = new byte[100];
        return System.Text.Encoding.UTF8.GetString(buffer, 0, (await client.ReceiveAsync(new ArraySegment<byte>(buffer), default)).Count);
    }

    [Fact]
    public async Task StreamsDebugOutputInOrder()
    {
        var listener = Start(out var port);
        var client = await Connect(port);
        Debug.WriteLine("Text: hello");
        // Write without a newline is still expected as its own frame, and WriteLine's newline is
        // expected not to appear in the text.
        Debug.Write("Button click: Button 1");
        Assert.Equal("Text: hello", await Receive(client));
        Assert.Equal("Button click: Button 1", await Receive(client));
        Debug.Listeners.Remove(listener);
    }

    [Fact]
    public async Task NewClientTakesOver()
    {
        var listener = Start(out var port);
        var first = await Connect(port);
        var second = await Connect(port);
        Debug.WriteLine("to second");
        Assert.Equal("to second", await Receive(second));
        // Reading on the first client must fail, so connecting a second client has to drop the
        // earlier connection.
        await Assert.ThrowsAnyAsync<Exception>(() => Receive(first));
        await second.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
        // Nobody is connected when this is written; the third client must then receive only the
        // later line, so nothing is held back for later clients.
        Debug.WriteLine("to nobody");
        var third = await Connect(port);
        Debug.WriteLine("to third");
        Assert.Equal("to third", await Receive(third));
        Debug.Listeners.Remove(listener);
    }

    [Fact]
    public void ReportsFailedStart()
    {
        // Keeps the port bound, so the second Initialize on the same port must fail.
        var running = Start(out var port);
        // Collects whatever the failing listener reports through Debug.
        var other = new TextWriterTraceListener(new System.IO.StringWriter());
        Debug.Listeners.Add(other);
        var listener = new WebSocketTraceListener();
        listener.Initialize(IPAddress.Loopback, port);
        Debug.Listeners.Remove(other);
        Debug.Listeners.Remove(running);
        Assert.Contains("An error ocurred", other.Writer.ToString());
        Assert.False(Debug.Listeners.Contains(listener));
    }
}
