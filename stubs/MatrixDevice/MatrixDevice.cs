// Stand-in for the M-8080D matrix unit (a device, which is not rebuilt here): it answers the
// program's frames on 127.0.0.1, TCP and UDP on one port, as one unit would, so that the program's
// scan, firmware update and memory export / import run without the hardware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommLibrary;
using MatrixUpdate;

public class MatrixDevice
{
    const int MemoryBlock = 3005;
    public ushort AppId = 6, DevId = 0x1201;
    public byte Version = 1, McuType = 1, SerType = 1;
    public string Name = "M-8080D", Dir = ".";
    public int Port = IPProces.DEVICE_PORT, RebootSeconds = 3;
    public byte[] Memory;

    TcpListener tcp;
    UdpClient udp;
    DateTime silentUntil;
    bool restore;
    string image;           // MCU1, MCU2 or DSP while one is being received
    byte[] imageData;

    public ushort Mcu2Id => (ushort)((DevId & 0xFF00) + 0x80);

    public static MatrixDevice fromArgs(string[] args)
    {
        var d = new MatrixDevice();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string v = args[i + 1];
            int n() => v.StartsWith("0x") ? Convert.ToInt32(v, 16) : int.Parse(v);
            switch (args[i])
            {
                case "--app": d.AppId = (ushort)n(); break;
                case "--dev": d.DevId = (ushort)n(); break;
                case "--ver": d.Version = (byte)n(); break;
                case "--mcu": d.McuType = (byte)n(); break;
                case "--ser": d.SerType = (byte)n(); break;
                case "--name": d.Name = v; break;
                case "--port": d.Port = n(); break;
                case "--reboot": d.RebootSeconds = n(); break;
                case "--dir": d.Dir = v; break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        d.Memory = d.factoryMemory();
        return d;
    }

    public byte[] factoryMemory()
    {
        var m = new byte[FinalConst.Memory_Max_Package * MemoryBlock];
        for (int i = 0; i < m.Length; i++)
            m[i] = (byte)(DevId * 31 + i / 7);
        return m;
    }

    /// <summary>
    /// Listens on 127.0.0.1 (port 0 takes a free one, which Port then holds).
    /// </summary>
    public void start()
    {
        Directory.CreateDirectory(Dir);
        tcp = new TcpListener(IPAddress.Loopback, Port);
        tcp.Start();
        Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
        run(() =>
        {
            while (true)
            {
                var stream = tcp.AcceptTcpClient().GetStream();
                run(() => serve(b => stream.Read(b, 0, b.Length), f => stream.Write(f)));
            }
        });
        run(() =>
        {
            IPEndPoint from = null;
            serve(b => { var d = udp.Receive(ref from); d.CopyTo(b, 0); return d.Length; },
                f => udp.Send(f, f.Length, from));
        });
        Console.WriteLine("{0} APP_ID {1} Device_ID {2:X4} on 127.0.0.1:{3}, TCP and UDP", Name, AppId, DevId, Port);
    }

    public void stop()
    {
        tcp.Stop();
        udp.Close();
    }

    static void run(Action a)
    {
        new Thread(() => { try { a(); } catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException) { } })
        { IsBackground = true }.Start();
    }

    void serve(Func<byte[], int> read, Action<byte[]> send)
    {
        var proc = new IoSocketProces();
        proc.FrameReceived += f =>
        {
            lock (this)
                foreach (var answer in handle(f))
                    send(answer);
        };
        var buf = new byte[65536];
        for (int n; (n = read(buf)) > 0; )
            proc.receive(buf, n);
    }

    /// <summary>
    /// The answers to one frame, by the unit's command table.
    /// </summary>
    public List<byte[]> handle(List<byte> f)
    {
        var answers = new List<byte[]>();
        int app = IPProces.getUShort(f, 5), dev = IPProces.getUShort(f, 7), cmd = f[9];
        bool scan = app == FinalConst.SCAN_ALL_APID && dev == FinalConst.SCAN_ALL_APID;
        bool mcu2 = dev == Mcu2Id && (cmd == FinalConst.CMD_MCU_IAP_Enter_IN_App || cmd == FinalConst.CMD_MCU_READY_PROGRAM || cmd == FinalConst.CMD_MCU_DO_PROGRAM);
        if (DateTime.Now < silentUntil || !(scan || app == AppId && (dev == DevId || mcu2)))
            return answers;

        Console.WriteLine("{0:HH:mm:ss} to {1:X4}/{2:X4} command {3:X2}, {4} bytes", DateTime.Now, app, dev, cmd, f.Count);
        var payload = f.GetRange(11, f.Count - IPProces.MIN_LEN).ToArray();
        void answer(params byte[] p) => answers.Add(IPProces.buildFrame(AppId, (ushort)dev, (byte)cmd, p));
        switch (cmd)
        {
            case FinalConst.CMD_CHECK_DEVICE:
                dev = DevId;
                answer(new[] { Version, McuType, SerType }.Concat(Encoding.ASCII.GetBytes(Name.PadRight(16, '\0')).Take(16)).ToArray());
                break;
            case FinalConst.CMD_MCU_IAP_Enter_IN_App:
                if (!mcu2)
                    silentUntil = DateTime.Now.AddSeconds(RebootSeconds);
                break;
            case FinalConst.CMD_Restore_Factory:
                restore = payload[0] == 1;
                break;
            case FinalConst.CMD_MCU_READY_PROGRAM:
            case FinalConst.CMD_DSP_EnterUpdateBegin:
                int segments = IPProces.getUShort(payload, 0) + (cmd == FinalConst.CMD_DSP_EnterUpdateBegin ? 1 : 0);
                image = cmd == FinalConst.CMD_DSP_EnterUpdateBegin ? "DSP" : mcu2 ? "MCU2" : "MCU1";
                imageData = new byte[segments * FinalConst.Firmware_Max_len];
                answer();
                break;
            case FinalConst.CMD_MCU_DO_PROGRAM:
            case FinalConst.CMD_DSP_DO_PROGRAM:
                int index = IPProces.getUShort(payload, 0);
                Array.Copy(payload, 2, imageData, index * FinalConst.Firmware_Max_len, FinalConst.Firmware_Max_len);
                answer(payload[0], payload[1]);
                if ((index + 1) * FinalConst.Firmware_Max_len == imageData.Length)
                    storeImage();
                break;
            case FinalConst.CMD_A8FINISH_PROGRAM:
                Console.WriteLine("update mode left");
                break;
            case FinalConst.CMD_MemoryExport:
                for (int b = 0; b < FinalConst.Memory_Max_Package; b++)
                    answer(new[] { (byte)b }.Concat(Memory.Skip(b * MemoryBlock).Take(MemoryBlock)).ToArray());
                break;
            case FinalConst.CMD_MemoryImport:
                Array.Copy(payload, 1, Memory, payload[0] * MemoryBlock, MemoryBlock);
                answer(payload[0]);
                break;
        }
        return answers;
    }

    void storeImage()
    {
        string path = Path.Combine(Dir, image + ".bin");
        File.WriteAllBytes(path, imageData);
        Console.WriteLine("{0} image stored in {1}", image, path);
        if (restore)
        {
            Memory = factoryMemory();
            restore = false;
            Console.WriteLine("factory memory restored");
        }
        if (image == "MCU1")
            silentUntil = DateTime.Now.AddSeconds(RebootSeconds);
        image = null;
    }
}
