using System;
using System.Collections.Generic;

namespace DeviceCommunicator.DeviceFactory
{
    /// <summary>
    /// Simple class to store the busses data queue.
    /// </summary>
    public class TCommunicationQueueItem
    {
        /// <summary>
        /// Data stored by this instance of a queue item.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Only C'Tor for a queue item, i.e. the data to be queued up on
        /// the bus.
        /// </summary>
        public TCommunicationQueueItem(byte[] data_source)
        {
            // The data is copied, so later changes to the caller's array do not alter what is
            // queued. A null source throws here.
            Data = new byte[data_source.Length];
            data_source.CopyTo(Data, 0);
        }
    }
}
