using System;
using System.Threading;
using System.ComponentModel;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceSeggerUSB
{
    /// <summary>
    /// Background worker to receive data from an Segger USB device and pass it
    /// to an owner communication channel.
    /// 
    /// The owner monitors the the status of the worker using the following members:
    ///     Property: "ChannelClosed" that indicates that the worker channel is closed.
    /// </summary>
    public class SeggerUsbRxThread
    {
        /// <summary>
        /// Each read blocks for up to 1000 ms, which also bounds how long a close waits for this
        /// worker.
        /// </summary>
        private const int READ_TIMEOUT = 1000;          // 1000 ms
        private const int READ_BUFFER_MAX_SIZE = 1024;

        private IDeviceCommunicator         owner_channel;
        private Segger.UsbBulkDevice        usb_device;
        private BackgroundWorker            background_worker;
        private byte[]                      rx_buffer_actual;
        /// <summary>
        /// Once set, reads stop but the loop keeps running until Terminate. Only the
        /// ChannelUnusable setter clears it.
        /// </summary>
        private bool                        channel_unusable; 

        /// <summary>
        /// Polled by the owner's close loop on another thread. It is true before Start and set
        /// again by both the end of DoWork and RunWorkerCompleted.
        /// </summary>
        public bool ChannelClosed { get; private set; }
        public bool ChannelIsClosing
        {
            get
            {
                // True from Terminate until the worker exits.
                return ((background_worker != null) && background_worker.CancellationPending);
            }
        }
        /// <summary>
        /// Read error timeouts indicated the channel is unusable.
        /// The channel is closed an a user notification occurs.
        /// </summary>
        public bool ChannelUnusable { get { return channel_unusable; } set { channel_unusable = value; } }

        /// <summary>
        /// Creates a background worker is pass in created and connected device id.
        /// </summary>
        public SeggerUsbRxThread
            (IDeviceCommunicator owner_channel,
             Segger.UsbBulkDevice usb_device)
        {
            this.owner_channel = owner_channel;
            this.usb_device = usb_device;
            channel_unusable = false;
            // Stays true until Start, so closing before Start does not wait.
            ChannelClosed = true;   // Until start is called...

            background_worker = new BackgroundWorker();
            background_worker.WorkerSupportsCancellation = true;
            // Progress reports are how data and failures leave the worker. ProgressChanged runs
            // through the synchronization context captured at RunWorkerAsync, or on a pool thread
            // if there is none.
            background_worker.WorkerReportsProgress = true;

            background_worker.DoWork += new DoWorkEventHandler(DoWork);
            background_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            background_worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
        }

        /// <summary>
        /// Cleans up after the channel terminated: Called when the later of the background worker's completion
        /// times out.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork normally sets this already; this covers DoWork ending by an exception.
            ChannelClosed = true;
        }

        /// <summary>
        /// Handles Progress reports from the background worker.
        /// Reported progress user state types are:
        ///     TOnRxReceivedArgs       :   Device and channel received data.  Propagate event to owner channel object.
        ///     TOnChannelFailureArgs   :   Device and channel closed due to a failure.  Propagate event to owner channel object.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Both checks run; a state matching neither type is ignored.
            if (e.UserState is TOnRxReceivedArgs)
            {
                owner_channel.NotifyRxReceived((TOnRxReceivedArgs)e.UserState);
            }

            if (e.UserState is TOnChannelFailureArgs)
            {
                owner_channel.NotifyChannelFailure((TOnChannelFailureArgs)e.UserState);
            }
        }

        /// <summary>
        /// Works until the background worker is closed.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The read buffer holds 1023 bytes (READ_BUFFER_MAX_SIZE - 1), and it is reused for
            // every read.
            byte[] rxData = new byte[READ_BUFFER_MAX_SIZE - 1];
            int rx_read_count;
            int failure_count = 0;

            // Cancellation is checked once per pass, so Terminate takes effect after the current
            // read returns.
            while (!worker.CancellationPending)
            {
                // After the channel becomes unusable, the loop only sleeps until it is cancelled,
                // so the failure is reported once.
                if (!channel_unusable)
                {
                    try
                    {
                        rx_read_count = usb_device.ReadTimed(rxData, READ_TIMEOUT);
                        if (rx_read_count == 0)
                        {
                            // Counts consecutive empty reads: 20 reads at 1000 ms each, about 20 s
                            // of silence, mark the channel unusable. Any data resets the count.
                            failure_count++;
                        }

                        if ((rx_read_count == 0) && (failure_count == 20))
                        {
                            channel_unusable = true;
                        }

                        if (rx_read_count > 0)
                        {
                            failure_count = 0;
                            // An exact-size copy is made for each read because rxData is
                            // overwritten by the next read while the owner handles this one.
                            rx_buffer_actual = new byte[rx_read_count];
                            Array.Copy(rxData, rx_buffer_actual, rx_read_count);
                            // ReportProgress does not wait for the handlers; the percentage is
                            // always 0.
                            background_worker.ReportProgress
                                (0, new TOnRxReceivedArgs(owner_channel, rx_buffer_actual));
                        }
                        else if (rx_read_count < 0)
                        {
                            channel_unusable = true;
                        }
                    }
                    catch
                    {
                        // Any exception from the device marks the channel unusable.
                        channel_unusable = true;
                    }

                    if (channel_unusable)
                    {
                        background_worker.ReportProgress
                            (0, new TOnChannelFailureArgs(owner_channel, ComFailTypes.Receive));
                    }
                }

                // The 1 ms pause keeps the loop from spinning once reads have stopped.
                Thread.Sleep(1);
            }

            // Set on the worker thread, so the owner's close poll ends without needing
            // RunWorkerCompleted to be delivered to a thread that may be blocked in that poll.
            ChannelClosed = true;
        }

        /// <summary>
        /// Starts the background worker reading data from the USB device.
        /// The start may be asynchronous and is started by the owner.
        /// </summary>
        public void Start()
        {
            // Cleared before the worker starts, so a close right after Start waits for it.
            ChannelClosed = false;
            // RunWorkerAsync throws if the worker is already running; OpenConnection starts each
            // instance once.
            background_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Terminates the background worker to take down the underlaying flasher
        /// device comm object.
        /// </summary>
        public void Terminate()
        {
            // Only requests cancellation; wait on ChannelClosed for the worker to exit.
            background_worker.CancelAsync();
        }
    }
}
