using System;
using System.Collections.Generic;
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.HexFileInfo;

namespace FlasherCommunicator.WorkFlow
{
    /// <summary>
    /// Programs the main processor through its boot loader. The owner carries the bytes:
    /// it sends Transmitbuffer and hands each reply to DataReceiveHandler.
    /// 
    /// Frame, both ways: Id, payload length, payload, checksum (two's complement of the
    /// 8 bit sum of the bytes before it). The panel acknowledges a packet with 0x06.
    /// </summary>
    public class MainProcWorkFlow
    {
        private const byte ACK = 0x06;
        private const byte CMND_READ_BOOT_LOADER_INFO = 0x49;
        private const byte CMND_WRITE_PACKET = 0x57;
        private const byte CMND_RUN_APPLICATION = 0x55;
        private const int BOOT_LOADER_INFO_LENGTH = 6;
        private const byte MODE_READY = 0;
        private const int PANEL_REFUSED = 101;

        private readonly List<byte> rx_frame = new List<byte>();
        private int packet_count;
        private int next_packet;

        /// <summary>
        /// Frame to be sent next by the owner; null when there is none.
        /// </summary>
        public byte[] Transmitbuffer;
        public TrxState trxState = TrxState.E_RX_IDLE;
        /// <summary>
        /// Command sent last.
        /// </summary>
        public FlashCommand flashCMd = new FlashCommand();
        /// <summary>
        /// Packets acknowledged, stepping over 101: 101 means the panel refuses to be programmed.
        /// </summary>
        public int FlashProgress { get; private set; }
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Starts programming the image read last: asks for the boot loader info.
        /// </summary>
        public void Program()
        {
            FlashProgress = 0;
            next_packet = 0;
            packet_count = ExtractMainProHexFileInfo.PacketCount();
            rx_frame.Clear();
            trxState = TrxState.WaitInDataReply;
            Send(CMND_READ_BOOT_LOADER_INFO, new byte[0]);
        }

        /// <summary>
        /// Handles the bytes received: the boot loader info frame, which may come
        /// in pieces, then the acknowledge of each packet.
        /// </summary>
        public void DataReceiveHandler(byte[] data, int length)
        {
            if (trxState == TrxState.WaitInDataReply)
            {
                for (int i = 0; i < length; i++)
                {
                    rx_frame.Add(data[i]);
                }
                if ((rx_frame.Count < 2) || (rx_frame.Count < rx_frame[1] + 3))
                {
                    return;
                }

                ReadBootLoaderInfo();
                if (PanelBLInfo.isValid && (rx_frame[7] == MODE_READY))
                {
                    trxState = TrxState.WriteRead;
                    SendNextPacket();
                }
                else
                {
                    trxState = TrxState.E_RX_IDLE;
                    FlashProgress = PANEL_REFUSED;
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
                rx_frame.Clear();
            }
            else if ((trxState == TrxState.WriteRead) && (length > 0) && (data[0] == ACK))
            {
                if (next_packet < packet_count)
                {
                    SendNextPacket();
                }
                else
                {
                    trxState = TrxState.E_RX_IDLE;
                    Send(CMND_RUN_APPLICATION, new byte[0]);
                }
                FlashProgress += (FlashProgress == PANEL_REFUSED - 1) ? 2 : 1;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fills PanelBLInfo from the boot loader info frame.
        /// </summary>
        private void ReadBootLoaderInfo()
        {
            PanelBLInfo.isValid = (rx_frame[1] >= BOOT_LOADER_INFO_LENGTH) && (Checksum(rx_frame, rx_frame.Count - 1) == rx_frame[rx_frame.Count - 1]);
            if (PanelBLInfo.isValid)
            {
                PanelBLInfo.productCode = rx_frame[2];
                PanelBLInfo.pcbNo = rx_frame[3] | (rx_frame[4] << 8);
                PanelBLInfo.pcbRev = rx_frame[5];
                PanelBLInfo.swVer = rx_frame[6];
            }
        }

        /// <summary>
        /// Sends the next packet: its address (uint32, little endian) and up to 128 image bytes.
        /// </summary>
        private void SendNextPacket()
        {
            int offset = next_packet * ExtractMainProHexFileInfo.PACKET_SIZE;
            int count = Math.Min(ExtractMainProHexFileInfo.PACKET_SIZE, FlasherGlobalDefinitions.Image.Length - offset);
            uint address = FlasherGlobalDefinitions.StartAddress + (uint)offset;
            byte[] payload = new byte[4 + count];
            payload[0] = (byte)address;
            payload[1] = (byte)(address >> 8);
            payload[2] = (byte)(address >> 16);
            payload[3] = (byte)(address >> 24);
            Array.Copy(FlasherGlobalDefinitions.Image, offset, payload, 4, count);
            next_packet++;
            Send(CMND_WRITE_PACKET, payload);
        }

        /// <summary>
        /// Frames the command into Transmitbuffer.
        /// </summary>
        private void Send(byte id, byte[] payload)
        {
            var frame = new List<byte> { id, (byte)payload.Length };
            frame.AddRange(payload);
            frame.Add(Checksum(frame, frame.Count));
            flashCMd.Id = id;
            Transmitbuffer = frame.ToArray();
        }

        /// <summary>
        /// Two's complement of the 8 bit sum of the first count bytes.
        /// </summary>
        private static byte Checksum(List<byte> frame, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += frame[i];
            }
            return (byte)(-sum);
        }
    }
}
