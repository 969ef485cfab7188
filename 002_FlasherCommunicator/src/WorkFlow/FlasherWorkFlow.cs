/*
 * Programs a processor in boot mode over a device channel, using the image and addresses in
 * FlasherGlobalDefinitions and the product code in AppInfo, so both must be filled before
 * FlashDevice is called. FlashDevice opens the channel on a background task and runs Program, a
 * fixed series of command and reply exchanges. Each exchange clears the shared receive buffer,
 * transmits, then blocks on rx_lock until the receive handler has added enough bytes, the failure
 * handler sets channel_failed, or 2 s pass. Results leave through Progress, NoResponse and the two
 * events, all raised on that background thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using FlasherCommunicator.CommandStrcture;
using FlasherCommunicator.FlasherDefinitions;

namespace FlasherCommunicator.WorkFlow
{
    /// <summary>
    /// Programs the loop card's Renesas processor in boot mode, over the panel's
    /// SEGGER USB link or RS232, with the image read last.
    /// </summary>
    public class FlasherWorkFlow
    {
        private const string RS232_PORT_NAME = "COM3";
        private const int REPLY_TIMEOUT = 2000;     // 2 s
        private const int PAGE_SIZE = 256;
        private const int PROGRESS_MAX = 50;
        private const int PANEL_REFUSED = 101;
        private const byte ACK = 0x06;
        private const byte NACK = 0x15;
        private const string BOOT_VERSION_PREFIX = "VER.";
        private const int BOOT_VERSION_LENGTH = 8;
        private const int STATUS_LENGTH = 2;
        private const int PRODUCT_CODE_INDEX = 4;

        private IDeviceCommunicator     channel;
        /// <summary>
        /// Bytes received since the current exchange began; filled by Channel_OnRxReceived and read
        /// by Exchange, both only under rx_lock.
        /// </summary>
        private readonly List<byte>     rx_data = new List<byte>();
        private readonly object         rx_lock = new object();
        /// <summary>
        /// Set by the failure handler; it ends any wait in Exchange and, once the channel is
        /// closed, turns the result into Panel_Disconnected.
        /// </summary>
        private bool                    channel_failed;

        /// <summary>
        /// Programming progress, 0 to 50; 101 when the panel refuses boot mode.
        /// </summary>
        public int Progress { get; private set; }
        /// <summary>
        /// 0 on success, else the ProgramFailures value + 1.
        /// </summary>
        public int NoResponse { get; private set; }
        public event EventHandler ProgressChanged;
        public event EventHandler DeviceResponse;

        /// <summary>
        /// Starts programming in the background; DeviceResponse is raised at its end.
        /// </summary>
        public void FlashDevice()
        {
            Task.Factory.StartNew(() =>
            {
                ProgramFailures? failure;
                channel_failed = false;
                channel = new FactoryDeviceCommunicator().GetDeviceType(RS232_PORT_NAME);
                channel.OnRxReceived += Channel_OnRxReceived;
                channel.OnChannelFailure += Channel_OnChannelFailure;
                try
                {
                    failure = channel.OpenConnection() ? Program() : ProgramFailures.Panel_Not_Connected;
                }
                catch (Exception)
                {
                    failure = ProgramFailures.Panel_Not_Connected;
                }
                // Handlers are removed before closing, so a failure event raised by the close
                // itself does not reach channel_failed.
                channel.OnRxReceived -= Channel_OnRxReceived;
                channel.OnChannelFailure -= Channel_OnChannelFailure;
                channel.CloseConnection();
                if (channel_failed)
                {
                    failure = ProgramFailures.Panel_Disconnected;
                }

                // Adding 1 keeps every failure above 0, which means success; a boot mode refusal
                // also ends with 0 and is told apart only by Progress being 101.
                NoResponse = (failure == null) ? 0 : (int)failure + 1;
                DeviceResponse?.Invoke(this, EventArgs.Empty);
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The boot mode sequence; null on success or when the panel refuses boot mode.
        /// </summary>
        private ProgramFailures? Program()
        {
            byte[] reply = Exchange(CommandFramer.CMND_USER_SET_BOOT_MODE_ON_PANEL_PERIPHERAL(), 1);
            // NACK is a refusal, not an error: it is reported through Progress while the result
            // stays success.
            if ((reply != null) && (reply[0] == NACK))
            {
                SetProgress(PANEL_REFUSED);
                return null;
            }
            // No reply within 2 s, or a first byte other than ACK and NACK, is taken as the wrong
            // panel.
            if ((reply == null) || (reply[0] != ACK))
            {
                return ProgramFailures.Wrong_Panel;
            }

            reply = Exchange(CommandFramer.CMND_READ_BOOT_VERSION(), BOOT_VERSION_LENGTH);
            if (reply == null)
            {
                return ProgramFailures.Wrong_Panel;
            }
            string version = Encoding.ASCII.GetString(reply);
            TBootLoaderInfo.isValid = version.StartsWith(BOOT_VERSION_PREFIX);
            int sw_version;
            // The digits after the prefix with dots removed, e.g. "VER.1.05" gives 105; if they do
            // not parse, swVer becomes 0.
            int.TryParse(version.Substring(BOOT_VERSION_PREFIX.Length).Replace(".", ""), out sw_version);
            TBootLoaderInfo.swVer = sw_version;
            if (!TBootLoaderInfo.isValid)
            {
                return ProgramFailures.Wrong_Panel;
            }

            // The ID check is sent without waiting for a reply; its outcome is read from the
            // second status byte, where both ID check bits must be set.
            channel.Transmit(CommandFramer.CMND_WRITE_ID_CHECK());
            reply = Exchange(CommandFramer.CMND_CHECK_ID_STATUS(), STATUS_LENGTH);
            if ((reply == null) || !BitSet(reply[1], (int)TSRD1Bits.sr1_ID_CHECK_1) || !BitSet(reply[1], (int)TSRD1Bits.sr1_ID_CHECK_2))
            {
                return ProgramFailures.Wrong_Panel;
            }

            // Byte 4 of this 256 byte reply holds the device's product code, which must match the
            // code from the hex file in AppInfo or be 0xFF, as on a blank device.
            reply = Exchange(CommandFramer.CMND_CHECK_PRODUCT_CODE(), PAGE_SIZE);
            if ((reply == null) || ((reply[PRODUCT_CODE_INDEX] != AppInfo.product_code) && (reply[PRODUCT_CODE_INDEX] != 0xFF)))
            {
                return ProgramFailures.Wrong_Panel;
            }

            // Erase is sent alone, then the status is read once; the erase counts as done only if
            // that one read shows ready and no erase error.
            channel.Transmit(CommandFramer.CMND_ERASE_BLOCKS());
            if (!StatusReady(CommandFramer.CMND_CHECK_BLOCKS_ERASED(), TSRD0Bits.sr0_ERASE_ERROR))
            {
                return ProgramFailures.Program_Failed;
            }

            uint start = FlasherGlobalDefinitions.StartAddress;
            uint end = FlasherGlobalDefinitions.EndAddress;
            // Pages start on 256 byte boundaries, so writing begins at the page holding start.
            // Example: start 0xC010 and end 0xC1FF give first page 0xC000 and (0x1FF / 256) + 1 =
            // 2 pages.
            uint first_page = start - (start % PAGE_SIZE);
            int pages = (int)((end - first_page) / PAGE_SIZE) + 1;
            for (int page = 0; page < pages; page++)
            {
                uint address = first_page + (uint)(page * PAGE_SIZE);
                byte[] page_data = new byte[PAGE_SIZE];
                for (uint i = 0; i < PAGE_SIZE; i++)
                {
                    // Bytes of a page outside start..end are sent as 0xFF; inside, the image index
                    // is the address less start, so 0xC010 maps to Image[0].
                    bool in_image = (address + i >= start) && (address + i <= end);
                    page_data[i] = in_image ? FlasherGlobalDefinitions.Image[address + i - start] : (byte)0xFF;
                }
                channel.Transmit(CommandFramer.CMND_PROGRAM_PAGE(address, page_data));
                if (!StatusReady(CommandFramer.CMND_PROGRAM_PAGE_STATUS(), TSRD0Bits.sr0_PROGRAM_ERROR))
                {
                    return ProgramFailures.Program_Failed;
                }
                // Integer division spreads 0 to 50 over the pages and makes the last page always
                // report 50; with 2 pages the steps are 25 and 50.
                SetProgress((page + 1) * PROGRESS_MAX / pages);
            }

            return null;
        }

        /// <summary>
        /// Reads the status register: ready set and the error bit clear.
        /// </summary>
        private bool StatusReady(byte[] command, TSRD0Bits error_bit)
        {
            // Byte 0 of the status reply carries the ready bit and the error bit named by the
            // caller.
            byte[] reply = Exchange(command, STATUS_LENGTH);
            return (reply != null) && BitSet(reply[0], (int)TSRD0Bits.sr0_READY) && !BitSet(reply[0], (int)error_bit);
        }

        private static bool BitSet(byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        private void SetProgress(int progress)
        {
            Progress = progress;
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends the command and gathers its reply until reply_count bytes (packet_INTACT)
        /// or 2 s (packet_TIMED_OUT); null unless intact.
        /// </summary>
        private byte[] Exchange(byte[] command, int reply_count)
        {
            TRxStates rx_state = TRxStates.packet_TIMED_OUT;
            // The deadline is absolute: remaining is recomputed after each wake, so a reply
            // arriving in pieces still has 2 s in total.
            DateTime timeout = DateTime.Now.AddMilliseconds(REPLY_TIMEOUT);
            lock (rx_lock)
            {
                // Clearing before transmitting drops leftover bytes of earlier replies; rx_lock is
                // held through Transmit, so a quick reply waits in the handler until Monitor.Wait
                // releases the lock.
                rx_data.Clear();
                channel.Transmit(command);
                TimeSpan remaining = timeout - DateTime.Now;
                while (!channel_failed && (rx_data.Count < reply_count) && (remaining > TimeSpan.Zero))
                {
                    Monitor.Wait(rx_lock, remaining);
                    remaining = timeout - DateTime.Now;
                }
                if (!channel_failed && (rx_data.Count >= reply_count))
                {
                    rx_state = TRxStates.packet_INTACT;
                }
                // Only the first reply_count bytes are returned; any extra stay in rx_data until
                // the next exchange clears them.
                return (rx_state == TRxStates.packet_INTACT) ? rx_data.GetRange(0, reply_count).ToArray() : null;
            }
        }

        private void Channel_OnRxReceived(object sender, TOnRxReceivedArgs e)
        {
            lock (rx_lock)
            {
                rx_data.AddRange(e.Data);
                // Wakes Exchange to recheck the byte count; it goes back to waiting if the reply
                // is still short.
                Monitor.PulseAll(rx_lock);
            }
        }

        private void Channel_OnChannelFailure(object sender, TOnChannelFailureArgs e)
        {
            lock (rx_lock)
            {
                channel_failed = true;
                Monitor.PulseAll(rx_lock);
            }
        }
    }
}
