// STAND-IN, not the real hardware: one BSU-KS control unit and one gas detector on one serial
// line, answering the requests of ../shared/DESIGN.md's frame table so that the program can be run
// and tested without the devices. The BSU EEPROM (1024 bytes) and the detector EEPROM (256 bytes)
// live in image files that are created when missing and rewritten on every change; the BSU's log
// comes from a text file, one record a line: "dd.mm.yy hh:mm code address".
//
// mono DeviceStandIn.exe PORT BSU_IMAGE DETECTOR_IMAGE LOG_FILE [BSU_SYS [DET_SYS [DET_NET]]]
// (defaults: BSU system address 0; detector system address 1, network address 1)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

class DeviceStandIn
{
    const byte cmdReadByteEE = 0x03, cmdWriteByteEE = 0x04, cmdReadWordEE = 0x05, cmdReadLog = 0x06,
               cmdTelemetryOff = 0x08, cmdTelemetryStop = 0x09, cmdTelemetryStart = 0x0A,
               cmdOK = 0x80, cmdError = 0x81;

    static void Main(string[] args)
    {
        string bsu_file = args[1], det_file = args[2];
        byte bsu_sys = (byte)(args.Length > 4 ? int.Parse(args[4]) : 0);
        byte det_sys = (byte)(args.Length > 5 ? int.Parse(args[5]) : 1);
        byte det_net = (byte)(args.Length > 6 ? int.Parse(args[6]) : 1);
        byte[] bsu = LoadImage(bsu_file, 1024, true);
        byte[] det = LoadImage(det_file, 256, false);
        List<byte[]> log = ReadLog(args[3]);
        bsu[6] = (byte)(log.Count >> 8);
        bsu[7] = (byte)log.Count;
        File.WriteAllBytes(bsu_file, bsu);

        SerialPort port = new SerialPort(args[0], 57600);
        port.Open();
        Console.WriteLine("stand-in on " + args[0] + ": BSU " + bsu_sys + "/" + bsu[0] + ", detector " + det_sys + "/" + det_net);
        List<byte> rx = new List<byte>();
        byte[] buf = new byte[256];
        while (true)
        {
            int n = port.Read(buf, 0, buf.Length);
            for (int i = 0; i < n; i++) rx.Add(buf[i]);
            // A request is S AA 55 L C A [Ehi Elo] [D] X; L counts the bytes from L to X.
            int start;
            while ((start = FindHeader(rx)) >= 0 && rx.Count >= start + 3 && rx.Count >= start + 2 + rx[start + 2])
            {
                byte sys = rx[start - 1];
                byte[] f = rx.GetRange(start + 2, rx[start + 2]).ToArray();
                rx.RemoveRange(0, start + 2 + f.Length);
                byte x = 0;
                foreach (byte b in f) x ^= b;
                if (f.Length < 4 || x != 0) continue;
                byte cmd = f[1], adr = f[2];
                int ee = f.Length >= 6 ? (f[3] << 8) | f[4] : -1;
                byte[] reply = null;
                if (sys == bsu_sys && adr == bsu[0])
                {
                    if (cmd == cmdTelemetryOff || cmd == cmdTelemetryStop || cmd == cmdTelemetryStart)
                        reply = new byte[0];
                    else if (cmd == cmdReadByteEE && ee >= 0 && ee < bsu.Length)
                        reply = new byte[] { bsu[ee] };
                    else if (cmd == cmdReadWordEE && ee >= 0 && ee + 1 < bsu.Length)
                        reply = new byte[] { bsu[ee], bsu[ee + 1] };
                    else if (cmd == cmdReadLog && ee >= 0 && ee < log.Count)
                        reply = log[ee];
                    else if (cmd == cmdWriteByteEE && f.Length >= 7 && ee < bsu.Length)
                    {
                        bsu[ee] = f[5];
                        File.WriteAllBytes(bsu_file, bsu);
                        reply = new byte[0];
                    }
                }
                else if (sys == det_sys && adr == det_net)
                {
                    if (cmd == cmdReadByteEE && ee >= 0 && ee < det.Length)
                        reply = new byte[] { det[ee] };
                    else if (cmd == cmdWriteByteEE && f.Length >= 7 && ee < det.Length)
                    {
                        det[ee] = f[5];
                        File.WriteAllBytes(det_file, det);
                        reply = new byte[0];
                    }
                }
                else
                {
                    continue;
                }
                // The unit answers with its address as it was when the request came in.
                byte[] frame = new byte[6 + (reply == null ? 0 : reply.Length)];
                frame[0] = 0xAA;
                frame[1] = 0x55;
                frame[2] = (byte)(frame.Length - 2);
                frame[3] = reply == null ? cmdError : cmdOK;
                frame[4] = adr;
                if (reply != null) Array.Copy(reply, 0, frame, 5, reply.Length);
                for (int i = 2; i < frame.Length - 1; i++) frame[frame.Length - 1] ^= frame[i];
                port.Write(frame, 0, frame.Length);
            }
        }
    }

    // Index of the 55 after AA, with at least one byte (S) before the AA; -1 when none yet.
    static int FindHeader(List<byte> rx)
    {
        for (int i = 1; i + 1 < rx.Count; i++)
            if (rx[i] == 0xAA && rx[i + 1] == 0x55) return i;
        return -1;
    }

    static byte[] LoadImage(string file, int size, bool bsu)
    {
        if (File.Exists(file)) return File.ReadAllBytes(file);
        byte[] image = new byte[size];
        // BSU: address 0, valve bytes 0, the 18 names of 20 chars from 0x20 all spaces.
        if (bsu) for (int i = 0x20; i < 0x20 + 18 * 20; i++) image[i] = 0x20;
        File.WriteAllBytes(file, image);
        return image;
    }

    static List<byte[]> ReadLog(string file)
    {
        List<byte[]> log = new List<byte[]>();
        if (!File.Exists(file)) return log;
        foreach (string line in File.ReadAllLines(file))
        {
            string[] p = line.Split(new char[] { ' ', '.', ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 7) continue;
            byte[] record = new byte[7];
            for (int i = 0; i < 7; i++) record[i] = byte.Parse(p[i]);
            log.Add(record);
        }
        return log;
    }
}
