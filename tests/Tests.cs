using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SCSIdiag.Tests
{
    static class Tests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private static int passed = 0;
        private static int failed = 0;

        [STAThread]
        static int Main()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            // The target's counters last for the process, so this runs first, on a fresh target.
            StartStopShowsTargetCounts();
            ClosingWhilePumpingReadsTargetCounts();
            PortWithoutTargetPumpsNothing();
            CountersAboveSixteenBitsDecode();
            Console.WriteLine(passed + " passed, " + failed + " failed");
            return failed == 0 ? 0 : 1;
        }

        static void Check(string what, bool ok)
        {
            if (ok) passed++;
            else { failed++; Console.WriteLine("FAIL: " + what); }
        }

        /// <summary>Opens the port with the start's own CreateFile, as Program.Main does.</summary>
        static Pump Open(string port)
        {
            MethodInfo createFile = typeof(Pump).Assembly.GetType("SCSIdiag.Program").GetMethod("CreateFile", Private);
            IntPtr sh = (IntPtr)createFile.Invoke(null, new object[] { port, 0xC0000000u, 3u, IntPtr.Zero, 3u, 0u, IntPtr.Zero });
            Pump pump = new Pump(sh);
            pump.Show();
            return pump;
        }

        /// <summary>Turns the message loop, so the worker and the 250 ms timer run.</summary>
        static void Run(double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static void StartStop(Pump pump, double seconds)
        {
            Button button = (Button)pump.Controls["StartStopButton"];
            button.PerformClick();
            Run(seconds);
            button.PerformClick();
            Run(0.5);
        }

        /// <summary>The remote Total, Good, Bad and Byte Count boxes, which outlive the closed form.</summary>
        static Control[] Remote(Pump pump)
        {
            string[] names = { "RemoteTotalPackets", "RemoteGoodPackets", "RemoteBadPackets", "RemoteByteCount" };
            return Array.ConvertAll(names, name => pump.Controls[name]);
        }

        static void CheckRemote(string test, Control[] remote, long total)
        {
            Check(test + ": remote Total " + remote[0].Text + " is " + total, remote[0].Text == total.ToString());
            Check(test + ": remote Good is Total", remote[1].Text == total.ToString());
            Check(test + ": remote Bad is 0", remote[2].Text == "0");
            Check(test + ": Byte Count is Total x 131072", remote[3].Text == (total * 131072).ToString());
        }

        static void StartStopShowsTargetCounts()
        {
            Pump pump = Open(@"\\.\Scsi0:");
            StartStop(pump, 1);
            long sent = long.Parse(pump.Controls["PumpCount"].Text);
            Check("START, STOP: packets pumped", sent > 0);
            Check("START, STOP: all successful", pump.Controls["SuccessfulCount"].Text == sent.ToString());
            CheckRemote("START, STOP", Remote(pump), sent);
            StartStop(pump, 1);
            long sentAgain = long.Parse(pump.Controls["PumpCount"].Text);
            Check("second START, STOP: counts carry on", sentAgain > sent && pump.Controls["SuccessfulCount"].Text == sentAgain.ToString());
            CheckRemote("second START, STOP", Remote(pump), sentAgain);
            pump.Close();
        }

        static void ClosingWhilePumpingReadsTargetCounts()
        {
            Pump pump = Open(@"\\.\Scsi0:");
            Control[] remote = Remote(pump);
            ((Button)pump.Controls["StartStopButton"]).PerformClick();
            Run(1);
            pump.Close();
            long total;
            Check("closing: remote counts read", long.TryParse(remote[0].Text, out total) && total > 0);
            CheckRemote("closing", remote, total);
        }

        static void PortWithoutTargetPumpsNothing()
        {
            Pump pump = Open(@"\\.\Scsi9:");
            Control[] remote = Remote(pump);
            // The button turns back to START by itself here, so closing runs the inquiry.
            ((Button)pump.Controls["StartStopButton"]).PerformClick();
            Run(0.5);
            Check("no target: nothing pumped", pump.Controls["PumpCount"].Text == "0" && pump.Controls["SuccessfulCount"].Text == "0");
            pump.Close();
            foreach (Control box in remote)
                Check("no target: " + box.Name + " stays empty", box.Text == "");
        }

        /// <summary>
        /// The target's counts straddle the halves of InquiryPage0's uints; counts above 16 bits
        /// check the high halves, which a short run never reaches.
        /// </summary>
        static void CountersAboveSixteenBitsDecode()
        {
            byte[] page = new byte[128];
            BitConverter.GetBytes(0x01020304).CopyTo(page, 34);
            BitConverter.GetBytes(0x05060708).CopyTo(page, 38);
            BitConverter.GetBytes(0x090A0B0C).CopyTo(page, 42);
            BitConverter.GetBytes(0x0D0E0F1011121314L).CopyTo(page, 46);
            GCHandle pin = GCHandle.Alloc(page, GCHandleType.Pinned);
            object ip0 = Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(Pump).GetNestedType("InquiryPage0", Private));
            pin.Free();
            Pump pump = new Pump(IntPtr.Zero);
            typeof(Pump).GetMethod("ExtractIP0data", Private).Invoke(pump, new[] { ip0 });
            Check("decode: total", (int)typeof(Pump).GetField("totalPackets", Private).GetValue(pump) == 0x01020304);
            Check("decode: good", (int)typeof(Pump).GetField("totalPacketsGood", Private).GetValue(pump) == 0x05060708);
            Check("decode: bad", (int)typeof(Pump).GetField("totalPacketsBad", Private).GetValue(pump) == 0x090A0B0C);
            Check("decode: bytes", (long)typeof(Pump).GetField("totalBytes", Private).GetValue(pump) == 0x0D0E0F1011121314L);
        }
    } // class Tests
} // namespace
