/*
 * Runs a SCSI write stress test through a device handle the caller passes in. START runs a
 * BackgroundWorker that first sends an INQUIRY, then sends 128 KiB WRITE commands in a loop,
 * counting every attempt and every reply with SCSI status 0. A UI timer copies those two counters
 * to the screen. STOP, or closing the form, cancels the worker and spins until PumpThreadExited is
 * set. It then sends another INQUIRY, and ExtractIP0data decodes the 128-byte reply into the
 * remote totals that are shown. Both requests put a SCSIPassthrough struct and 32 sense bytes in
 * one unmanaged block, which points at a separate 128 KiB data block.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SCSIdiag
{
    public partial class Pump : Form
    {
        //
        // import bits from Microsoft
        //
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            byte[] lpInBuffer,
            uint nInBufferSize,
            [Out] byte[] lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
            );

        /// <summary>
        /// This is the overload both requests use. The same unmanaged block is passed as input and
        /// output, so the driver writes status and the actual transfer length back into the struct.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            [Out] IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
            );

        //Commands for our HBA device driver
#pragma warning disable 0169 //disable unused constant warning
        private const uint IOCTL_SCSI_PASS_THROUGH_DIRECT = 0x000004D014;
        /// <summary>
        /// IOCTL_SCSI_PASS_THROUGH_DIRECT is used by both requests. With this code the driver moves
        /// data straight to and from the buffer that DataBuffer points at.
        /// </summary>
        private const uint IOCTL_SCSI_PASS_THROUGH = 0x000004D004;

        /// <summary>
        /// These go in the DataIn field and give the transfer direction from the host's side.
        /// </summary>
        private const byte SCSI_IOCTL_DATA_OUT = 0;
        private const byte SCSI_IOCTL_DATA_IN = 1;
        private const byte SCSI_IOCTL_DATA_UNSPECIFIED = 2;

        private const int SENSE_INFO_SIZE = 32;
        /// <summary>
        /// This is 128 KiB. It is the size of every data block and also of PatternBuffer (65536
        /// shorts of 2 bytes each), so the pattern fills the block exactly.
        /// </summary>
        private const int DEFAULT_BUF_SIZE = 131072;

        #region "inquiry page 0 data"
        /// <summary>
        /// The fields add up to 128 bytes: five ushorts (10), 22 bytes, eight uints (32) and a
        /// 64-byte array. 128 is the transfer length SendInquiryPage0Request demands before it
        /// overlays this struct on the data block. Only uint0 to uint5 are read, by ExtractIP0data.
        /// </summary>
        private struct InquiryPage0
        {
            public ushort Junk;
            public ushort Fixed1;
            public ushort Fixed2;
            public ushort Fixed3;
            public ushort Fixed4;

            public byte Name0;
            public byte Name1;
            public byte Name2;
            public byte Name3;
            public byte Name4;
            public byte Name5;
            public byte Name6;
            public byte Name7;
            public byte Name8;
            public byte Name9;
            public byte Name10;
            public byte Name11;
            public byte Name12;
            public byte Name13;
            public byte Name14;
            public byte Name15;
            public byte Name16;
            public byte Name17;
            public byte Name18;
            public byte Name19;
            public byte Name20;
            public byte Name21;

            public uint uint0;
            public uint uint1;
            public uint uint2;
            public uint uint3;
            public uint uint4;
            public uint uint5;
            public uint uint6;
            public uint uint7;

            /// <summary>
            /// These 64 bytes bring the struct to 128, so PtrToStructure reads exactly the bytes
            /// the check in SendInquiryPage0Request requires.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] RemainingJunk;
        }
        #endregion

        //Format of data sent to SCSI device host adapter
        #region "passthrough structures"
        private struct SCSIPassthrough
        {
            public ushort Length;
            public byte SCSIStatus;
            public byte PathID;
            public byte TargetID;
            public byte LogicalUnitNumber;
            public byte CommandDescriptorBlockLength;
            public byte SenseInfoLength;
            public byte DataIn;

            public uint DataTransferLength;
            public uint TimeOutValue;

            /// <summary>
            /// This holds the data buffer's address. Because it is an IntPtr, the
            /// struct is 44 bytes in a 32-bit process and 56 in a 64-bit one. Length and
            /// SenseInfoOffset come from Marshal.SizeOf, so they follow either size.
            /// </summary>
            public IntPtr DataBuffer;
            public uint SenseInfoOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] CommandDescriptorBlock;
        } // struct SCSIPassthrough

        private struct SCSIPassthroughBuffered
        {
            public Pump.SCSIPassthrough SPT;
            public uint Filler;     // Realign buffers to double word boundary
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DEFAULT_BUF_SIZE)]
            public byte[] Buffer;
        } // struct SCSIPassthroughBuffered

        /// <summary>
        /// The ByValArray of 65536 shorts marshals to 131072 bytes, which is DEFAULT_BUF_SIZE.
        /// StructureToPtr therefore writes exactly the allocated data block.
        /// </summary>
        private struct PatternBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65536)]
            public short[] pattern;
        } // struct PatternBuffer

        #endregion
#pragma warning restore 0169 //restore warning

        /// <summary>
        /// The worker writes both counters and the timer reads them on the UI thread.
        /// sentPacketCount counts every send; goodPacketCount counts only sends that came back with
        /// status 0.
        /// </summary>
        private int sentPacketCount = 0;
        private int goodPacketCount = 0;
        /// <summary>
        /// This is kept across packets, so each packet continues the sequence where the previous
        /// one stopped, wrapping within Int16.
        /// </summary>
        private Int16 patternValue = 0;
        /// <summary>
        /// It is true while no worker loop is active. PumpThreadStop spins until the worker sets it
        /// back to true.
        /// </summary>
        private bool PumpThreadExited = true;

        /// <summary>
        /// ExtractIP0data fills these four during any successful inquiry, and PumpThreadStop shows
        /// them.
        /// </summary>
        private int totalPackets;
        private int totalPacketsGood;
        private int totalPacketsBad;
        private long totalBytes;

        /// <summary>
        /// This is passed as hDevice to every DeviceIoControl call, and the pump loop runs only
        /// while it is non-zero. The form never opens or closes it.
        /// </summary>
        private IntPtr sh = IntPtr.Zero;
        private bool IsRunning = false;
        /// <summary>
        /// Its DoWork handler and cancellation support are attached in Pump_Load.
        /// </summary>
        private BackgroundWorker PumpThread = new BackgroundWorker();

        public Pump(IntPtr passedsh)
        {
            sh = passedsh;
            InitializeComponent();
        } // ctor

        private void StartStop_Click(object sender, EventArgs e)
        {
            // The IsRunning and IsBusy guards keep RunWorkerAsync from being called on a busy
            // worker, which would throw. The worker stays busy a moment after a stop, until its
            // end is reported on this thread, and a START in that moment is dropped.
            if (IsRunning == false)
            {
                if (PumpThread.IsBusy == true) return;
                // Set here, not in the worker, so a stop before the worker begins still waits.
                PumpThreadExited = false;
                PumpThread.RunWorkerAsync();
                // The label and IsRunning change only after RunWorkerAsync has returned without
                // throwing.
                StartStopButton.Text = "STOP";
                IsRunning = true;
            }
            else
            {
                // This blocks the UI thread until the worker reports its exit, then reads the
                // remote counts.
                PumpThreadStop();
                StartStopButton.Text = "START";
                IsRunning = false;
            }
        } // StartStop_Click

        private void PumpThread_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The opening inquiry checks that the target answers before any writes. It also
            // refreshes the remote totals, though they are not shown yet.
            if (SendInquiryPage0Request(sh) == false)
            {
                // Nothing runs, so show START again, on the UI thread.
                BeginInvoke((MethodInvoker)delegate { StartStopButton.Text = "START"; IsRunning = false; });
                // The flag is set even on this early return, so a PumpThreadStop waiting on it can
                // finish.
                PumpThreadExited = true;
                return;
            }
            while (sh != IntPtr.Zero)
            {
                // Cancellation is checked once per packet. A stop therefore waits for the packet
                // in flight, whose timeout is 12 seconds.
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    break;
                }
                else
                {
                    sentPacketCount++;
                    if (SendTestDataPacket(sh) == true) goodPacketCount++;
                }
            }
            // The last step of the worker; it ends the wait loop in PumpThreadStop.
            PumpThreadExited = true;
        } // PumpThread_DoWork

        /// <summary>
        /// This runs on the UI thread, from the button and from FormClosing. When no pump is
        /// running the flag is already true, so the wait is skipped and only the inquiry is sent.
        /// The inquiry comes after the wait, so it never overlaps a write on the handle.
        /// </summary>
        private void PumpThreadStop()
        {
            PumpThread.CancelAsync();
            while (PumpThreadExited == false)
            {
                //
                // wait for the thread to exit
                //
                Thread.Sleep(10);
            }
            //
            // get counts from target
            //
            if (SendInquiryPage0Request(sh) == true)
            {
                // These fields were just refreshed by ExtractIP0data inside the inquiry above.
                RemoteTotalPackets.Text = totalPackets.ToString();
                RemoteGoodPackets.Text = totalPacketsGood.ToString();
                RemoteBadPackets.Text = totalPacketsBad.ToString();
                RemoteByteCount.Text = totalBytes.ToString();
            }
        } // PumpThreadStop

        /// <summary>
        /// The method returns true only when the driver returned some bytes and the SCSIStatus
        /// written back is 0. The return value of DeviceIoControl is not consulted.
        /// </summary>
        private bool SendTestDataPacket(IntPtr sh)
        {
            //
            // sends a 64K block with ints in a pattern
            //
            bool success = false;

            //
            // Build the structure.
            //
            SCSIPassthrough spt = new SCSIPassthrough();
            spt.CommandDescriptorBlock = new Byte[16];
            spt.PathID = 7;
            spt.TargetID = 5;
            spt.LogicalUnitNumber = 0;
            spt.Length = Convert.ToUInt16(System.Runtime.InteropServices.Marshal.SizeOf(typeof(SCSIPassthrough)));
            spt.CommandDescriptorBlockLength = 6;
            spt.SenseInfoLength = SENSE_INFO_SIZE;
            spt.DataTransferLength = DEFAULT_BUF_SIZE;
            // In this struct the timeout is in seconds.
            spt.TimeOutValue = 12;
            // DATA_OUT means the 128 KiB block travels from host to target.
            spt.DataIn = SCSI_IOCTL_DATA_OUT;

            //
            // Fill in the CDB (SCSI A write sector starting at 512).
            //
            spt.CommandDescriptorBlock[0] = 10;      // write command
            // In a six-byte WRITE, bytes 1 to 3 hold the block address, so byte 2 = 2 gives 2 ×
            // 256 = 512. A transfer length of 0 in byte 4 means 256 blocks.
            spt.CommandDescriptorBlock[1] = 0;
            spt.CommandDescriptorBlock[2] = 2;       // sector 512
            spt.CommandDescriptorBlock[3] = 0;
            spt.CommandDescriptorBlock[4] = 0;
            spt.CommandDescriptorBlock[5] = 0;

            //
            // calculate the offset of the SenseData
            //
            spt.SenseInfoOffset = (UInt32)Marshal.SizeOf(spt);

            IntPtr ptrData = IntPtr.Zero;
            int length;

            //
            // allocate the memory buffer
            //
            IntPtr buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(DEFAULT_BUF_SIZE);

            //
            // set the data
            //
            spt.DataBuffer = buf;
            spt.DataTransferLength = DEFAULT_BUF_SIZE;

            //
            // create the pattern buffer
            //
            PatternBuffer patternbuffer = new PatternBuffer();
            // The first 65535 entries take successive values of patternValue. The last entry is
            // the negated running sum, so all 65536 shorts add to zero modulo 65536. Starting from
            // 0, the values run 0 to 65534 (wrapped to shorts), sumPB becomes -32767, the last
            // entry is 32767, and patternValue ends at -1 for the next packet.
            patternbuffer.pattern = new short[65536];
            short sumPB = 0;
            for (int i = 0; i < 65535; i++)
            {
                patternbuffer.pattern[i] = patternValue;
                sumPB = (short)(sumPB + patternValue);
                patternValue++;
            }
            patternbuffer.pattern[65535] = (short)-sumPB;

            //
            // put pattern buffer into allocated memory block
            //
            System.Runtime.InteropServices.Marshal.StructureToPtr(patternbuffer, buf, true);

            //
            // copy the SCSIPassthrough info to the space behind the buffer
            //
            length = Marshal.SizeOf(spt) + SENSE_INFO_SIZE;
            // The block holds the struct followed by SENSE_INFO_SIZE bytes, which is where
            // SenseInfoOffset points the driver's sense data.
            ptrData = System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
            System.Runtime.InteropServices.Marshal.StructureToPtr(spt, ptrData, true);

            uint returned = 0;
            DeviceIoControl(sh, IOCTL_SCSI_PASS_THROUGH_DIRECT, ptrData, (uint)length, ptrData, (uint)length, out returned, IntPtr.Zero);

            //
            // Display SCSI Passthrough data
            //
            if (returned > 0)
            {
                // The struct is read back because the driver wrote SCSIStatus into this block.
                SCSIPassthrough passthru = (SCSIPassthrough)Marshal.PtrToStructure(ptrData, typeof(SCSIPassthrough));
                if (passthru.SCSIStatus != 0)
                    success = false;
                else
                    success = true;
            } // if
            else {
                success = false;
            }

            // Both blocks are freed on every path, once the call has returned.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrData);

            return success;

        } // SendTestDataPacket

        /// <summary>
        /// This sends an INQUIRY with a data-in transfer into a 128 KiB block. It succeeds only
        /// when the driver reports exactly 128 bytes moved and status 0; those bytes are then
        /// decoded into the remote totals. The worker calls it at start and the UI thread calls it
        /// at stop.
        /// </summary>
        private bool SendInquiryPage0Request(IntPtr sh)
        {
            bool success = false;

            //
            // Build the structure.
            //
            SCSIPassthrough spt = new SCSIPassthrough();
            spt.CommandDescriptorBlock = new Byte[16];
            spt.PathID = 7;
            spt.TargetID = 5;
            spt.LogicalUnitNumber = 0;
            spt.Length = Convert.ToUInt16(System.Runtime.InteropServices.Marshal.SizeOf(typeof(SCSIPassthrough)));
            spt.CommandDescriptorBlockLength = 6;
            spt.SenseInfoLength = SENSE_INFO_SIZE;
            spt.DataTransferLength = DEFAULT_BUF_SIZE;
            spt.TimeOutValue = 1;
            spt.DataIn = SCSI_IOCTL_DATA_IN;

            //
            // Fill in the CDB. (SCSI_INQUIRY 0x12)
            //
            spt.CommandDescriptorBlock[0] = 18;      // Inquiry command
            spt.CommandDescriptorBlock[1] = 0x00;
            spt.CommandDescriptorBlock[2] = 0x00;
            spt.CommandDescriptorBlock[3] = 197;
            // Byte 4 asks for 128 bytes, the length checked after the call.
            spt.CommandDescriptorBlock[4] = 128;
            spt.CommandDescriptorBlock[5] = 0;     // control byte


            //
            // calculate the offset of the SenseData
            //
            spt.SenseInfoOffset = (UInt32)Marshal.SizeOf(spt);

            IntPtr ptrData = IntPtr.Zero;
            int length;

            //
            // allocate the memory buffer
            //
            IntPtr buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(DEFAULT_BUF_SIZE);

            //
            // set the data buffer
            //
            spt.DataBuffer = buf;
            // The driver overwrites this with the count it actually transferred, which the check
            // below reads back.
            spt.DataTransferLength = DEFAULT_BUF_SIZE;

            //
            // copy the SCSIPassthrough info to the space behind the buffer
            //
            length = Marshal.SizeOf(spt) + SENSE_INFO_SIZE;
            ptrData = System.Runtime.InteropServices.Marshal.AllocHGlobal(length);
            System.Runtime.InteropServices.Marshal.StructureToPtr(spt, ptrData, true);

            uint returned = 0;
            DeviceIoControl(sh, IOCTL_SCSI_PASS_THROUGH_DIRECT, ptrData, (uint)length, ptrData, (uint)length, out returned, IntPtr.Zero);

            //
            // Display SCSI Passthrough data
            //
            if (returned > 0)
            {
                SCSIPassthrough passthru = (SCSIPassthrough)Marshal.PtrToStructure(ptrData, typeof(SCSIPassthrough));
                if ((passthru.DataTransferLength == 128) && (passthru.SCSIStatus == 0))
                {
                    //
                    // success.. display returned data
                    //
                    InquiryPage0 ip0 = (InquiryPage0)Marshal.PtrToStructure(buf, typeof(InquiryPage0));
                    ExtractIP0data(ip0);
                    success = true;
                } // if (passthru.DataTransferLength == 128)
                else {
                    success = false;
                }
            } // if (returned > 0)
            else {
                success = false;
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrData);

            return success;

        } // SendInquiryPage0Request

        /// <summary>
        /// Each counter is a 32-bit value that straddles two uints: the high half of one and the
        /// low half of the next. On a little-endian host these are the values at byte offsets 34,
        /// 38 and 42, and totalBytes is the 64-bit value at 46. For example, uint0 = 0x00050000 and
        /// uint1 = 0x00000001 give totalPackets = 5 + 65536 = 65541.
        /// </summary>
        private void ExtractIP0data(InquiryPage0 ip0)
        {
            totalPackets = (int)((ip0.uint0 >> 16) + (ip0.uint1 << 16));
            totalPacketsGood = (int)((ip0.uint1 >> 16) + (ip0.uint2 << 16));
            totalPacketsBad = (int)((ip0.uint2 >> 16) + (ip0.uint3 << 16));
            totalBytes = (long)((ip0.uint3 >> 16) +
                        ((long)ip0.uint4 << 16) +
                        ((long)ip0.uint5 << 48));
        } // ExtractIP0data

        private void Pump_Load(object sender, EventArgs e)
        {
            // Cancellation support must be on, or CancelAsync in PumpThreadStop throws
            // InvalidOperationException.
            PumpThread.DoWork += new DoWorkEventHandler(PumpThread_DoWork);
            PumpThread.WorkerSupportsCancellation = true;
        } // Pump_Load

        private void Pump_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This waits for any running pump to end, then queries the target, even if the pump
            // was never started.
            PumpThreadStop();
        } // Pump_FormClosing

        private void ScreenUpdateTimer_Tick(object sender, EventArgs e)
        {
            // The counters are read on the UI thread while the worker may be changing them, so the
            // display can lag the worker by up to one tick.
            PumpCount.Text = sentPacketCount.ToString();
            SuccessfulCount.Text = goodPacketCount.ToString();
        }

    } // class Pump
} // namespace
