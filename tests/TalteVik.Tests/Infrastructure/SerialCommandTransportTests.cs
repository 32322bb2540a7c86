/*
 * Bridges a loopback TCP listener to a pty with socat so the test plays the device. The transport
 * opens the pty and sends a command. The test reads that command on the TCP side, writes a canned
 * reply and checks which text SendAsync returns. Each case gets its own listener, link and socat
 * process, all released in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Transports.Serial;
using Xunit;

namespace TalteVik.Tests.Infrastructure;

public class SerialCommandTransportTests
{
    // Which received line answers a command: "." acks a write, "?" refuses, a text read skips a
    // stray "." and stream lines, an ack command skips stream lines, silence times out with "".
    [Theory]
    [InlineData("103=5", ".\r", ".")]
    [InlineData("1000", "?\r", "?")]
    [InlineData("103", ".\r1,2,3\r12\r", "12")]
    [InlineData("$O", "0000000A,00000001,FFFFFFF6\r.\r", ".")]
    [InlineData("$X", "", "")]
    [InlineData("120=32", "00000001,00000002,00000003,00000004.\r", ".")]
    public async Task Reply_rules(string command, string deviceSends, string expected)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string link = Path.Combine(Path.GetTempPath(), "taltevik-pty-" + Guid.NewGuid().ToString("N"));
        // Port 0 lets the OS pick a free port; the listener is started first because socat
        // connects to the TCP side before it makes the link.
        var socat = Socat.Bridge(((IPEndPoint)listener.LocalEndpoint).Port, link);
        try
        {
            using var peer = await listener.AcceptTcpClientAsync();
            var transport = new SerialCommandTransport(new EndpointOpenConfig.Serial(link, 38400, 300, 300, true, true));
            await using (transport)
            {
                // Not awaited here, so the test can write the device's reply while the send is
                // pending.
                Task<string> reply = transport.SendAsync(command, 200);
                var buf = new byte[64];
                int n = await peer.GetStream().ReadAsync(buf, 0, buf.Length);
                Assert.Equal(command + "\r", Encoding.ASCII.GetString(buf, 0, n));
                byte[] answer = Encoding.ASCII.GetBytes(deviceSends);
                await peer.GetStream().WriteAsync(answer, 0, answer.Length);
                // In the "$X" case nothing is written, so the result comes from silence.
                Assert.Equal(expected, await reply);
            }
        }
        finally
        {
            listener.Stop();
            Socat.Stop(socat, link);
        }
    }
}
