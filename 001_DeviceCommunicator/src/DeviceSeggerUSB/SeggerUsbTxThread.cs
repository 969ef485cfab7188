using System;
using System.Collections.Concurrent;
using System.Threading;
using System.ComponentModel;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceSeggerUSB
{
    /// <summary>
    /// Background worker to transmit data from an owner communication channel
    /// to a Segger USB device.
    /// 
    /// The owner monitors the the status of the worker using the following members:
    ///     Property: "ChannelClosed" that indicates that the worker channel is closed.
    /// </summary>
    public class SeggerUsbTxThread
    {
        private IDeviceCommunicator             owner_channel;
        private Segger.UsbBulkDevice            usb_device;
        private BackgroundWorker                background_worker;
        /// <summary>
        /// Transmit enqueues from any caller thread while DoWork dequeues on the worker thread.
        /// </summary>
        private ConcurrentQueue<TCommunicationQueueItem>
                                                transmit_queue;
        /// <summary>
        /// Once set, queued items stay unsent and Transmit drops new data. Only the ChannelUnusable
        /// setter clears it.
        /// </summary>
        private bool                            channel_unusable;

        public bool ChannelClosed { get; private set; }
        public bool ChannelIsClosing
        {
            get
            {
                return ((background_worker != null) && background_worker.CancellationPending);
            }
        }

        /// <summary>
        /// Transmit error timeouts indicated the channel is unusable.
        /// The channel is closed an a user notification occurs.
        /// </summary>
        public bool ChannelUnusable { get { return channel_unusable; } set { channel_unusable = value; } }

        /// <summary>
        /// Creates a background worker is pass in created and connected device id.
        /// </summary>
        public SeggerUsbTxThread
            (IDeviceCommunicator owner_channel,
             Segger.UsbBulkDevice usb_device)
        {
            this.owner_channel = owner_channel;
            this.usb_device = usb_device;
            channel_unusable = false;
            ChannelClosed = true;   // Until start is called...

            background_worker = new BackgroundWorker();
            background_worker.WorkerSupportsCancellation = true;
            // Progress reports carry TxComplete and failure events off the worker thread.
            background_worker.WorkerReportsProgress = true;

            background_worker.DoWork += new DoWorkEventHandler(DoWork);
            background_worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            background_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);

            transmit_queue = new ConcurrentQueue<TCommunicationQueueItem>();
        }

        /// <summary>
        /// Called when the later of the background worker has terminated.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork normally sets this already; this covers DoWork ending by an exception.
            ChannelClosed = true;
        }

        /// <summary>
        /// Handles Progress reports from the background worker.
        /// Reported progress user state types are:
        ///     TOnTxCompleteArgs       :   Device and channel transmitted data.  Propagate event to owner channel object.
        ///     TOnChannelFailureArgs   :   Device and channel closed due to a failure.  Propagate event to owner channel object.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is TOnTxCompleteArgs)
            {
                owner_channel.NotifyTxComplete((TOnTxCompleteArgs)e.UserState);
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
            TCommunicationQueueItem next_item;
            int write_timeout;

            // Cancellation is checked only after the queue is drained, so a close waits for all
            // queued data, with each write taking up to its own timeout.
            while (!worker.CancellationPending)
            {
                // DoWork is the only consumer, so a positive Count means TryDequeue succeeds.
                while (!channel_unusable && (transmit_queue.Count > 0))
                {
                    try
                    {
                        if (transmit_queue.TryDequeue(out next_item))
                        {
                            // make write timeout relative to length
                            // of data written.  128 ms per byte.
                            write_timeout = 128 * next_item.Data.Length;
                            // For example, a 64-byte item gets 8192 ms. A short write counts as a
                            // failure, and that item is dropped rather than retried.
                            if (usb_device.WriteTimed(next_item.Data, write_timeout) == next_item.Data.Length)
                            {
                                // TxComplete carries the queued copy, not the caller's array.
                                background_worker.ReportProgress
                                    (0, new TOnTxCompleteArgs(owner_channel, next_item.Data));
                            }
                            else
                            {
                                channel_unusable = true;
                            }
                        }
                    }
                    catch
                    {
                        channel_unusable = true;
                    }

                    // Reported once: the inner loop exits when channel_unusable is set, and the
                    // outer loop then only sleeps.
                    if (channel_unusable)
                    {
                        background_worker.ReportProgress
                            (0, new TOnChannelFailureArgs(owner_channel, ComFailTypes.Transmit));
                    }
                }

                Thread.Sleep(1);
            }

            // Set on the worker thread, so the owner's close poll ends without needing
            // RunWorkerCompleted to be delivered.
            ChannelClosed = true;
        }

        /// <summary>
        /// Enqueues a transmit item from the owner channel.
        /// Does nothing if the channel is closing or unusable.
        /// </summary>
        public void Transmit(byte[] data)
        {
            // Data offered while closing or after a failure is dropped without notice.
            if (!ChannelIsClosing && !channel_unusable)
            {
                transmit_queue.Enqueue(new TCommunicationQueueItem(data));
            }
        }

        /// <summary>
        /// Starts the background worker transmitting data to the USB device.
        /// The start may be asynchronous and is started by the owner.
        /// </summary>
        public void Start()
        {
            ChannelClosed = false;
            // RunWorkerAsync throws if the worker is already running; OpenConnection starts each
            // instance once.
            background_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Terminates the background worker to take down the underlaying specific
        /// device comm object.
        /// </summary>
        public void Terminate()
        {
            // Only requests cancellation. The worker first drains the queue, and the owner waits
            // on ChannelClosed.
            background_worker.CancelAsync();
        }
    }
}
