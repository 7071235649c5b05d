/*
 * Drives MatrixUpdate's scan, firmware update, memory export and import, and settings paths end to
 * end against a MatrixDevice unit on loopback. A test sends a command through XCoreData and the
 * unit answers. CMDReceiver turns each answer into a window message, which the test reads in order
 * as a (message, high, low) triple. Files and memory on the unit side are then compared with what
 * was sent. The fixture lives for the whole class, and each test's constructor resets the shared
 * XCoreData and CMDReceiver state that some tests change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CommLibrary;
using MatrixUpdate;
using Xunit;

/// <summary>
/// The unit's stand-in on 127.0.0.1, reached over UDP as the program reaches it, with the
/// received frames handed to CMDReceiver and the window messages recorded.
/// </summary>
public class DeviceFixture : IDisposable
{
    public readonly string Dir = Directory.CreateTempSubdirectory().FullName;
    public readonly MatrixDevice Device;
    public readonly BlockingCollection<(int, int, int)> Messages = new BlockingCollection<(int, int, int)>();
    public readonly MessageReceiver Receiver = new MessageReceiver(FinalConst.FirmwareUpdateClass, FinalConst.FirmwareUpdateClass);

    public DeviceFixture()
    {
        // Port 0 lets the unit take a free port, read back from Device.Port. With reboot 0, the
        // unit's silent period after entering the updater or storing an MCU1 image ends at once,
        // so the next test's frames are not ignored.
        Device = MatrixDevice.fromArgs(new[] { "--app", "6", "--dev", "0x1201", "--ver", "1", "--mcu", "1", "--name", "M-8080D", "--port", "0", "--reboot", "0", "--dir", Dir });
        Device.start();
        var client = new Cilent("127.0.0.1", "127.0.0.1", Device.Port);
        client.connect();
        XCoreData.shareData().m_Client = client;
        // Frames reaching ioProc go to CMDReceiver, whose window messages Messages collects below.
        // Dispose unhooks this static handler again.
        IoSocketProces.ioProc.FrameReceived += CMDReceiver.handleFrame;
        Receiver.WndProc += (s, e) =>
        {
            var data = Marshal.PtrToStructure<COPYDATASTRUCT>(e.lParam);
            Messages.Add((e.Message, data.preWph, data.preWpl));
        };
    }

    public void Dispose()
    {
        IoSocketProces.ioProc.FrameReceived -= CMDReceiver.handleFrame;
        XCoreData.coreData.m_Client.close();
        Device.stop();
    }
}

public class MatrixUpdateTests : IClassFixture<DeviceFixture>
{
    readonly DeviceFixture fx;
    readonly XCoreData core = XCoreData.shareData();

    public MatrixUpdateTests(DeviceFixture fx)
    {
        this.fx = fx;
        // xUnit makes a new instance per test but shares the fixture. Messages left from an
        // earlier test are drained first. The ids and updateDev, which Mcu2UpdatesAtDevId1763 and
        // McuImageFollowsTheUnit change, are put back.
        while (fx.Messages.TryTake(out _)) { }
        core.APP_ID = 6;
        core.Device_ID = 0x1201;
        CMDReceiver.updateDev = Dev(6, 1, 1);
    }

    static CDeviceInfo Dev(int app, int version, int mcuType)
    {
        // The scan answer carries the version and MCU type in its first two payload bytes. The
        // serial type and the 16-byte name stay zero: 3 + 16 = 19 bytes.
        var payload = new byte[19];
        payload[0] = (byte)version;
        payload[1] = (byte)mcuType;
        return new CDeviceInfo(IPProces.buildFrame((ushort)app, 0x1201, 0xAA, payload).ToList());
    }

    /// <summary>
    /// The window messages up to and with last.
    /// </summary>
    List<(int, int, int)> Until((int, int, int) last)
    {
        // Collects messages until one equals last, waiting up to 5 seconds for each. Everything
        // before last is returned too, so comparing with an expected list also rules out extra or
        // reordered messages.
        var got = new List<(int, int, int)>();
        while (got.Count == 0 || !got.Last().Equals(last))
        {
            Assert.True(fx.Messages.TryTake(out var m, 5000), "no message after " + string.Join(" ", got));
            got.Add(m);
        }
        return got;
    }

    /// <summary>
    /// Loads an image as FirmwareProcess.readFileFromLocal does; returns it 0xFF-padded.
    /// </summary>
    byte[] Load(int flag, int length)
    {
        // Seeding Random with flag gives the same image on each run. For example, 2500 bytes give
        // (2500+1023)/1024 = 3 segments. The expected content is the file followed by 0xFF up to
        // the end of the buffer.
        var file = new byte[length];
        new Random(flag).NextBytes(file);
        core.firmware_segment[flag] = IOBinaryOperation.calcDataSegments_fromFileLen(length);
        core.initFirmwareData(length, flag);
        Array.Copy(file, core.m_fileWare[flag], length);
        return file.Concat(Enumerable.Repeat((byte)0xFF, core.m_fileWare[flag].Length - length)).ToArray();
    }

    /// <summary>
    /// The 33 x 3005 bytes of memory in an export: each 3020-byte frame's data after its block number.
    /// </summary>
    static byte[] Blocks(byte[] export) => Enumerable.Range(0, 33).SelectMany(b => export.Skip(b * 3020 + 12).Take(3005)).ToArray();

    List<(int, int, int)> Export()
    {
        // The buffer is cleared so the export fills it afresh. The 33 answers raise 0x308 for
        // blocks 0 to 32, and block 32 ends the wait.
        core.clearMemoryRead();
        CMDSender.readExportAllMemory_toFile(core.m_Client, core.APP_ID, core.Device_ID);
        return Until((0x405, 0x308, 32));
    }

    [Fact]
    public void ScanFindsTheUnit()
    {
        CDeviceInfo found = null;
        Action<CDeviceInfo> onFound = d => found = d;
        CMDReceiver.DeviceFound += onFound;
        // A8DEVICE_ID is zeroed so the last assertion shows that the scan answer set it.
        core.A8DEVICE_ID = 0;
        core.sendCMD_scanDevices();
        Assert.Equal(new[] { (0x401, 6, 0x1201) }, Until((0x401, 6, 0x1201)));
        CMDReceiver.DeviceFound -= onFound;
        Assert.Equal(("M-8080D", 6, 0x1201), (found.DeviceName, (int)found.AppID, (int)found.DeviceID));
        Assert.Equal(0x1201, core.A8DEVICE_ID);
    }

    [Fact]
    public void McuUpdateFromReadyToLastAck()
    {
        // The 3 segments trace as ready (0x300 with 3), one 0x301 per acknowledged segment 0, 1
        // and 2, then 0x302. The unit writes MCU1.bin once segment 2 fills its buffer.
        var image = Load(FinalConst.FVM_MCUI, 2500);
        core.sendCMD_MCU_EnterReady(3);
        var expected = new[] { (0x402, 0x300, 3), (0x402, 0x301, 0), (0x402, 0x301, 1), (0x402, 0x301, 2), (0x402, 0x302, 0) };
        Assert.Equal(expected, Until(expected.Last()));
        Assert.Equal(image, File.ReadAllBytes(Path.Combine(fx.Dir, "MCU1.bin")));
    }

    [Fact]
    public void DspUpdateFromBeginToLastAck()
    {
        // 1500 bytes make 2 segments, acknowledged as 0 and 1 between the DSP begin (0x303 with 2)
        // and 0x305.
        var image = Load(FinalConst.FVM_FDSP, 1500);
        core.sendCMD_DSP_GotoRest(6, 0x1201, 1);
        var expected = new[] { (0x402, 0x303, 2), (0x402, 0x301, 0), (0x402, 0x301, 1), (0x402, 0x305, 0) };
        Assert.Equal(expected, Until(expected.Last()));
        Assert.Equal(image, File.ReadAllBytes(Path.Combine(fx.Dir, "DSP.bin")));
    }

    [Fact]
    public void Mcu2UpdatesAtDevId1763()
    {
        var image = Load(FinalConst.FVM_FMCUII, 1024);
        // setDevID1763 keeps the high byte and sets the low byte to 0x80, so 0x1201 becomes
        // 0x1280. That is the id the unit answers as its second MCU, and the image lands in
        // MCU2.bin.
        core.setDevID1763(core.Device_ID);
        core.Device_ID = core.devid1763;
        core.sendCMD_MCU_EnterReady(1);
        var expected = new[] { (0x402, 0x300, 1), (0x402, 0x301, 0), (0x402, 0x302, 0) };
        Assert.Equal(expected, Until(expected.Last()));
        Assert.Equal(image, File.ReadAllBytes(Path.Combine(fx.Dir, "MCU2.bin")));
    }

    [Fact]
    public void McuImageFollowsTheUnit()
    {
        // devid1763 becomes 0x1280 while Device_ID stays 0x1201, and the cases vary only APP_ID,
        // version and MCU type. For example, APP_ID 6 with version 1 and MCU type 2 gives image 1,
        // and version 0 gives image 2. Once Device_ID equals devid1763, the MCU2 image is chosen.
        core.setDevID1763(0x1201);
        var cases = new (int app, int version, int mcuType, int image)[] {
            (6, 1, 1, 0), (6, 1, 2, 1), (6, 0, 0, 2), (34, 3, 0, 11), (34, 2, 0, 12), (33, 5, 0, 13),
            (33, 4, 0, 14), (8, 5, 0, 6), (8, 4, 0, 7), (11, 0, 0, 8), (10, 0, 0, 9), (9, 0, 0, 10) };
        foreach (var c in cases)
        {
            core.APP_ID = (ushort)c.app;
            CMDReceiver.updateDev = Dev(c.app, c.version, c.mcuType);
            Assert.Equal(c.image, CMDReceiver.mcuImage());
        }
        core.APP_ID = 6;
        core.Device_ID = core.devid1763;
        Assert.Equal(FinalConst.FVM_FMCUII, CMDReceiver.mcuImage());
    }

    [Fact]
    public void MemoryExportWritesAllBlocks()
    {
        // m_meoryRead keeps whole answer frames of 3020 bytes each: 14 of frame, 1 block number
        // and 3005 of data. So the file is 33 × 3020 = 99660 bytes, and Blocks recovers the unit's
        // memory from it.
        Assert.Equal(Enumerable.Range(0, 33).Select(b => (0x405, 0x308, b)), Export());
        var path = Path.Combine(fx.Dir, "export.Memy");
        IOBinaryOperation.writeBinaryToFile(path, core.m_meoryRead);
        Assert.Equal(99660, IOBinaryOperation.fileLength(path));
        Assert.Equal(fx.Device.Memory, Blocks(File.ReadAllBytes(path)));
    }

    [Fact]
    public void MemoryImportSendsEveryBlock()
    {
        var memory = new byte[33 * 3005];
        new Random(1).NextBytes(memory);
        var path = Path.Combine(fx.Dir, "import.Memy");
        // The import file is 33 frames of command 0x66, each holding its block number and 3005
        // bytes, the same layout an export writes. It is read back at its exact length.
        File.WriteAllBytes(path, Enumerable.Range(0, 33).SelectMany(b =>
            IPProces.buildFrame(6, 0x1201, 0x66, memory.Skip(b * 3005).Take(3005).Prepend((byte)b).ToArray())).ToArray());
        core.m_meoryRead = IOBinaryOperation.readBinaryFile(path, (int)IOBinaryOperation.fileLength(path));
        CMDSender.sendCMD_ImportMemory(0);
        Assert.Equal(Enumerable.Range(0, 33).Select(b => (0x405, 0x309, b)), Until((0x405, 0x309, 32)));
        Assert.Equal(memory, fx.Device.Memory);
    }

    [Fact]
    public void RestoreFactoryAfterTheNextImage()
    {
        // Memory is zeroed so that only a factory restore can make the export match factoryMemory.
        // On the unit, the restore flag takes effect only when the next image is stored; here that
        // is a 100-byte, one-segment MCU image ending with 0x302.
        fx.Device.Memory = new byte[33 * 3005];
        core.Is_Restore_Factory_setting(1);
        Load(FinalConst.FVM_MCUI, 100);
        core.sendCMD_MCU_EnterReady(1);
        Until((0x402, 0x302, 0));
        Export();
        Assert.Equal(fx.Device.factoryMemory(), Blocks(core.m_meoryRead));
    }

    [Fact]
    public void SettingsFillTheFirmwareData()
    {
        // The shipped settings are copied with four changes: checking switched on, the version at
        // index 8, and two checksums written as 0x5A and as a bare c3, both read as hex. Each
        // checksum key fills two neighbouring entries: 3 and 4 for the DSP, 13 and 14 for
        // M-800RCT.
        var path = Path.Combine(fx.Dir, "MatrixUpdate.ini");
        File.WriteAllText(path, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MatrixUpdate.ini"))
            .Replace("IsCheck=0", "IsCheck=1").Replace("MRCT_Ver=1.0", "MRCT_Ver=2.5")
            .Replace("DSP_CheckSum=00", "DSP_CheckSum=0x5A").Replace("M-800RCT_CheckSum=00", "M-800RCT_CheckSum=c3"));
        Assert.Equal("127.0.0.1", IniFile.loadSettings(path));
        Assert.True(core.m_fileWareIsCheck);
        Assert.Equal(("M-8080DMCU1.bin", "M-8080DMCU2.bin", "M-800RCT_O.bin"), (core.FIRMWARE_Files[0], core.FIRMWARE_Files[5], core.FIRMWARE_Files[14]));
        Assert.Equal(("1.0", "2.5"), (core.m_fileWareVer[0], core.m_fileWareVer[8]));
        Assert.Equal(new byte[] { 0, 0, 0, 0x5A, 0x5A, 0, 0, 0, 0, 0, 0, 0, 0, 0xC3, 0xC3 }, core.m_fileWareCheckSum);
        Assert.Equal(FinalConst.STRFirmares, core.STRFirmares.Take(9));
    }

    [Fact]
    public void XCoreDataSegmentAndMemoryRules()
    {
        core.setDevID1763(0x1234);
        Assert.Equal(0x1280, core.devid1763);

        var image = Load(FinalConst.FVM_FMCUII, 1500);
        // Segment 1 of a 1500-byte image starts at byte 1024 and runs to the end of the padded
        // buffer: 476 image bytes, then 0xFF.
        Assert.Equal(image.Skip(1024), core.getArayData(FinalConst.FVM_FMCUII, 1));

        core.clearMemoryRead();
        // A 3020-byte frame with block number 2 at index 11 is stored whole at 2 × 3020 = 6040. A
        // 3019-byte frame changes nothing, and neither does block 33, past the last block 32, so
        // every other byte stays zero.
        var frame = Enumerable.Repeat((byte)7, 3020).ToList();
        frame[11] = 2;
        core.pushMemoryData_toExport(frame);
        core.pushMemoryData_toExport(frame.Take(3019).ToList());
        frame[11] = 33;
        core.pushMemoryData_toExport(frame);
        Assert.Equal(Enumerable.Range(0, 99660).Select(i => i == 6040 + 11 ? (byte)2 : i / 3020 == 2 ? (byte)7 : (byte)0), core.m_meoryRead);
    }
}
