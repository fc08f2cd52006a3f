/*
 * Checks the network bridge against a real TCP client on a free local port. The bridge must be
 * blocked until a device connects. Each command must go out as comma-separated text with a
 * checksum. Replies must come back only as whole lines.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CalveVan;
using Xunit;

public class NetworkedBridgeTests
{
    private static string ReadWhole(ISerialBridge bridge)
    {
        // Polls up to 2000 times without sleeping; null means no whole line arrived in that span.
        for (int i = 0; i < 2000; i++)
        {
            object read = bridge.Read();
            if (read != null)
            {
                return read as string;
            }
        }
        return null;
    }

    [Fact]
    public void CommandsGoOutWithTheirChecksumAndRepliesComeBackAsWholeLines()
    {
        int port = SceneTest.FreePort();
        NetworkedSerialBridge bridge = new NetworkedSerialBridge(new BridgeStartArguments_Networked() { port = port }, "test driver");
        try
        {
            Assert.True(bridge.Blocked);
            using TcpClient device = new TcpClient("127.0.0.1", port);
            // Waits at most about 200 × 5 ms = 1 s for the bridge to see the connection.
            for (int i = 0; i < 200 && bridge.Blocked; i++)
            {
                Thread.Sleep(5);
            }
            Assert.False(bridge.Blocked);

            Assert.True(bridge.SendCommand(new ExecutableCommand_CalveVanAPI("hi", null, "hRQ", 1, 2.5f, true)));
            byte[] buffer = new byte[256];
            NetworkStream stream = device.GetStream();
            stream.ReadTimeout = 2000;
            int count = stream.Read(buffer, 0, buffer.Length);
            // The expected checksum is the sum of the character codes of the sent text
            // "hRQ,1,2.5,1", where true is written as 1. The checksum goes after ",h", and a
            // newline ends the line.
            int sum = 0;
            foreach (char c in "hRQ,1,2.5,1")
            {
                sum += c;
            }
            Assert.Equal("hRQ,1,2.5,1,h" + sum + "\n", Encoding.ASCII.GetString(buffer, 0, count));

            byte[] reply = Encoding.ASCII.GetBytes("OK\r\nPART");
            stream.Write(reply, 0, reply.Length);
            // "OK\r\n" is a full line, so it comes back without its line ending. "PART" has no end
            // yet, so Read gives null until "IAL\n" completes it as "PARTIAL".
            Assert.Equal("OK", ReadWhole(bridge));
            Assert.Null(bridge.Read());
            reply = Encoding.ASCII.GetBytes("IAL\n");
            stream.Write(reply, 0, reply.Length);
            Assert.Equal("PARTIAL", ReadWhole(bridge));
        }
        finally
        {
            // ClosePort runs even when an assert fails.
            bridge.ClosePort();
        }
    }
}
