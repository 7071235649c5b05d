/*
 * Checks the CommLibrary layer piece by piece: frame building and the byte-stream parser, the TCP
 * and UDP connections against loopback peers, the network-card search, the scan-answer parser, the
 * countdown clock, and window messages between receiver classes. The framing checks feed a private
 * IoSocketProces directly. The connection checks go through the shared IoSocketProces.ioProc,
 * which each connect points at the new client. AwaitFrame listens on that shared instance only for
 * the length of one send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using CommLibrary;
using MultiNetworkInterfaceLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CommLibraryTests
{
    /// <summary>
    /// Frame1 is 17 bytes: 14 of frame and 3 of payload. Its sum covers bytes 3 to 13:
    /// 0x00+0x11+0x00+0x06+0x12+0x01+0xAA+0x00+1+2+3 = 0xDA, the value the first assertion below
    /// spells out.
    /// </summary>
    static readonly byte[] Frame1 = IPProces.buildFrame(6, 0x1201, 0xAA, 1, 2, 3);
    static readonly byte[] Frame2 = IPProces.buildFrame(8, 0x2201, 0xF0, 0, 5);

    /// <summary>
    /// Runs each given array through one receive call on a new IoSocketProces and returns every
    /// frame it raised, in order.
    /// </summary>
    static List<List<byte>> Feed(params byte[][] reads)
    {
        var proc = new IoSocketProces();
        var frames = new List<List<byte>>();
        proc.FrameReceived += frames.Add;
        foreach (var r in reads)
            proc.receive(r, r.Length);
        return frames;
    }

    [Fact]
    public void NetworkCardsAreUpIPv4NotLoopback()
    {
        List<InterfaceModel> found = null;
        var multi = new MultiNetwork();
        // The list comes from the OnStopNetworkInterface event, and the assertions read it right
        // after SearchNetwork, so they need that event raised before SearchNetwork returns.
        multi.OnStopNetworkInterface += l => found = l.ToList();
        multi.SearchNetwork();
        var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
            && (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211));
        var expected = up.SelectMany(n => n.GetIPProperties().UnicastAddresses
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address.ToString()));
        Assert.Equal(expected, found.Select(m => m.Address));
        Assert.All(found, m => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(m.Address).AddressFamily));
        Assert.DoesNotContain(found, m => m.Address == "127.0.0.1");
    }

    [Fact]
    public void FramingCutsJoinsAndDrops()
    {
        // the layout: header, length, ids, command, payload, sum of bytes 3..N-4, end byte
        Assert.Equal(new byte[] { 1, 0x20, 3, 0, 17, 0, 6, 0x12, 1, 0xAA, 0, 1, 2, 3, 0, 0xDA, 0x40 }, Frame1);

        // Two frames in one read give two frames. A frame cut after 7 bytes, inside the ids, is
        // joined across two reads. The leading bytes 55 01 20 09 start like a header but break at
        // the third byte, and they are skipped.
        var both = Frame1.Concat(Frame2).ToArray();
        Assert.Equal(new[] { Frame1, Frame2 }, Feed(both).Select(f => f.ToArray()));
        Assert.Equal(new[] { Frame1 }, Feed(Frame1.Take(7).ToArray(), Frame1.Skip(7).ToArray()).Select(f => f.ToArray()));
        Assert.Equal(new[] { Frame1 }, Feed(new byte[] { 0x55, 1, 0x20, 9 }.Concat(Frame1).ToArray()).Select(f => f.ToArray()));

        // Byte 12 is payload byte 2, so flipping it breaks only the sum. badEnd keeps a good sum
        // but loses the 0x40 end byte. Both are dropped, and Frame2 still comes through after
        // them.
        var badSum = (byte[])Frame1.Clone();
        badSum[12] ^= 0xFF;
        var badEnd = (byte[])Frame1.Clone();
        badEnd[badEnd.Length - 1] = 0;
        Assert.Equal(new[] { Frame2 }, Feed(badSum, badEnd, Frame2).Select(f => f.ToArray()));
    }

    /// <summary>
    /// Hooks a blocking queue onto the shared ioProc for one send and waits up to 5 seconds for the
    /// first frame raised. The connection's receive thread does the raising, hence a thread-safe
    /// queue.
    /// </summary>
    static List<byte> AwaitFrame(Action send)
    {
        var got = new System.Collections.Concurrent.BlockingCollection<List<byte>>();
        IoSocketProces.ioProc.FrameReceived += got.Add;
        send();
        Assert.True(got.TryTake(out var frame, 5000));
        IoSocketProces.ioProc.FrameReceived -= got.Add;
        return frame;
    }

    [Fact]
    public void TcpCarriesFramesBothWays()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var client = new NetCilent("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
        Assert.True(client.connect());
        using var peer = server.AcceptTcpClient();
        // ioProc reports a connection once connect has registered this client as its active one.
        Assert.True(IoSocketProces.ioProc.IsConnected);

        client.sendByte(Frame1);
        var buf = new byte[Frame1.Length];
        // A TCP read may return fewer bytes than asked, so reading loops until the whole frame is
        // in.
        for (int n = 0; n < buf.Length; ) n += peer.GetStream().Read(buf, n, buf.Length - n);
        Assert.Equal(Frame1, buf);

        Assert.Equal(Frame2, AwaitFrame(() => peer.GetStream().Write(Frame2)).ToArray());
        client.close();
        server.Stop();
        Assert.False(IoSocketProces.ioProc.IsConnected);
    }

    [Fact]
    public void UdpCarriesFramesBothWays()
    {
        using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var client = new Cilent("127.0.0.1", "127.0.0.1", ((IPEndPoint)server.Client.LocalEndPoint).Port);
        Assert.True(client.connect());
        Assert.True(IoSocketProces.ioProc.IsConnected);

        client.sendByte(Frame1);
        IPEndPoint from = null;
        Assert.Equal(Frame1, server.Receive(ref from));
        Assert.Equal(Frame2, AwaitFrame(() => server.Send(Frame2, Frame2.Length, from)).ToArray());
        client.close();
        Assert.False(IoSocketProces.ioProc.IsConnected);
    }

    [Fact]
    public void DeviceInfoFromScanAnswer()
    {
        // The payload is version 1, MCU type 2, serial type 1 and the name NUL-padded to 16 bytes.
        // DeviceName comes back without the padding, and getDevInfo shows the ids as four hex
        // digits.
        var payload = new byte[] { 1, 2, 1 }.Concat(System.Text.Encoding.ASCII.GetBytes("M-8080D".PadRight(16, '\0'))).ToArray();
        var dev = new CDeviceInfo(IPProces.buildFrame(6, 0x1201, 0xAA, payload).ToList());
        Assert.Equal((6, 0x1201, 1, 2, 1, "M-8080D"), ((int)dev.AppID, (int)dev.DeviceID, dev.int_iFirmwareVersion, dev.Mcu_Type, dev.Ser_Type, dev.DeviceName));
        Assert.Equal("M-8080D  APP_ID: 0006  Device_ID: 1201  Version: 1  MCU type: 2", dev.getDevInfo());
    }

    [Fact]
    public void ReverClockCountsDownToItsEnd()
    {
        // Started at 3, the clock must report 2 and then 1 through countDownEvent and finish with
        // clockOverEvent within 6 seconds.
        var clock = new ReverClock(3);
        var seen = new List<int>();
        var over = new ManualResetEventSlim();
        clock.countDownEvent += (left, e) => seen.Add(left);
        clock.clockOverEvent += e => over.Set();
        clock.startClock();
        Assert.True(over.Wait(6000));
        Assert.Equal(new[] { 2, 1 }, seen);
    }

    [Fact]
    public void MessageReachesOnlyItsClass()
    {
        var got = new List<(string, int, int, int)>();
        var a = new MessageReceiver("TestWindowA", "A");
        var b = new MessageReceiver("TestWindowB", "B");
        // Each handler records which receiver got the message. lParam points at a COPYDATASTRUCT
        // carrying the two values sent. Only A, whose class name was addressed, may see 0x402 with
        // 0x301 and 7.
        EventHandler<MessageEventArgs> handler(string name) => (s, e) =>
        {
            var data = Marshal.PtrToStructure<COPYDATASTRUCT>(e.lParam);
            got.Add((name, e.Message, data.preWph, data.preWpl));
        };
        a.WndProc += handler("A");
        b.WndProc += handler("B");
        MessageReceiver.SendMessage("TestWindowA", 0x402, 0x301, 7);
        Assert.Equal(new[] { ("A", 0x402, 0x301, 7) }, got);
    }
}
