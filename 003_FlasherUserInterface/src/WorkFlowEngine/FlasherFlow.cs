/*
 * Drives flashing of a hex file to a device over a serial channel. GetProcessorName classifies the
 * file as LoopCard, MainProcessor or Invalid and stores the result in proName. GetHexInfo,
 * FlasherWorkFlow, WorkFlowEvents, ProgressChanged and DeviceResponse all branch on proName, so
 * the classification must run first. For LoopCard files the loop workflow flashes the device
 * itself. For main-processor files, ConnectPanel opens the channel, ProgramMainProcessor sends the
 * first packet, and each reply is then passed to MainProcWorkFlow with its next buffer
 * transmitted. Progress and response codes go out through the DataProgress and NoResponse setters,
 * which raise FlasherProgressChanged and FlasherDeviceResponse.
 */
using DeviceCommunicator.AbstractDeviceCommnunicator;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.HexFileInfo;
using FlasherCommunicator.HexFileValidation;
using FlasherCommunicator.WorkFlow;
using FlasherLogger.AbstractFlasher;
using FlasherLogger.FactoryFlasher;
using FlasherLogger.FlasherEnums;
using FlasherLogger.FlasherInterface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Flasher_UserInterface.WorkFlowEngine
{
    public class FlasherFlow
    {
        private AbstractFlasherCommunicator deviceCommunicator;
        public ConcurrentQueue<string> DataQueue;
        private ILogger fileLogger;
        private IDeviceCommunicator channel;
        private ProcessLoopCardHexFile processLoopHexFile;
        private ExtractHexFileInfo getLoopHexFileInfo;
        private FlasherWorkFlow LoopWorkFlow;
        private ExtractMainProHexFileInfo extractMainProHexFileInfo;
        private MainProcWorkFlow mainProcWorkFlow;
        private object monitor;
        private AbstractLogger abstractLogger = new FactoryLogger();
        private string _fileName;
        /// <summary>
        /// hexResLC, hexResMP and _dataProgress are static, so every FlasherFlow instance shares
        /// their values.
        /// </summary>
        private static string hexResLC = string.Empty;
        private static string hexResMP = string.Empty;
        private static int _dataProgress = 0;
        private int _noResponse = 0;
        private ConcurrentQueue<byte[]> txData;
        private byte[] Transmitbuffer;
        public event EventHandler FlasherProgressChanged;
        public event EventHandler FlasherDeviceResponse;
        private string proName = string.Empty;
        /// <summary>
        /// Only the transmit queue is created here; the other collaborators are created on first
        /// use.
        /// </summary>
        public FlasherFlow()
        {
            txData = new ConcurrentQueue<byte[]>();
        }

        public void ConnectPanel()
        {
            try
            {
                if (deviceCommunicator == null)
                {
                    deviceCommunicator = new FactoryDeviceCommunicator();
                }

                // The port name and device type are fixed. Events are attached only when the
                // factory returns a channel.
                channel = deviceCommunicator.GetDeviceType("COM3", DeviceTypes.RS232);

                if (!Directory.Exists(_dirName))
                {
                    Directory.CreateDirectory(_dirName);
                }

                // The log file lives under the per-user application-data folder in _dirName, which
                // is created above if it is missing.
                _fileName = Path.Combine(_dirName, "Logger.txt");

                if (abstractLogger == null)
                {
                    abstractLogger = new FactoryLogger();
                }

                fileLogger = abstractLogger.GetLogType(LogTypes.File);

                if (channel != null)
                {
                    channel.OnTxComplete += Channel_OnTxComplete;
                    channel.OnRxReceived += Channel_OnRxReceived;
                    channel.OnChannelFailure += Channel_OnChannelFailure;
                    // Handlers are attached before OpenConnection so that events raised while the
                    // channel opens reach this class.
                    channel.OpenConnection();
                }
            }
            catch(Exception)
            {
                // Any failure while connecting sets NoResponse to 1, which raises
                // FlasherDeviceResponse.
                NoResponse = 1;
            }
        }


        private void Channel_OnRxReceived(object sender, TOnRxReceivedArgs e)
        {
            // A reply whose first byte is 0x06 is always passed to the main-processor workflow;
            // any other reply is passed only while the workflow is in WaitInDataReply. A buffer
            // produced by handling is sent once, then cleared so it cannot be resent, and
            // readdatacount counts each one sent.
            if (e.Data[0] == 0x06)
            {
                mainProcWorkFlow.DataReceiveHandler(e.Data, e.Data.Length);
                if (mainProcWorkFlow.Transmitbuffer != null)
                {
                    channel.Transmit(mainProcWorkFlow.Transmitbuffer);
                    mainProcWorkFlow.Transmitbuffer = null;
                    readdatacount++;
                }
            }
            else if (mainProcWorkFlow.trxState == TrxState.WaitInDataReply)
            {
                mainProcWorkFlow.DataReceiveHandler(e.Data, e.Data.Length);
                if (mainProcWorkFlow.Transmitbuffer != null)
                {
                    channel.Transmit(mainProcWorkFlow.Transmitbuffer);
                    mainProcWorkFlow.Transmitbuffer = null;
                    readdatacount++;
                }
            }
        }

        private void Channel_OnTxComplete(object sender, TOnTxCompleteArgs e)
        {
            writedatacount++;
            // Each completed transmission is counted and its bytes are queued in txData.
            txData.Enqueue(e.Data);
        }

        private void Channel_OnChannelFailure(object sender, TOnChannelFailureArgs e)
        {
            try
            {
                // A channel failure reports NoResponse 2 unless the current command Id is 0x55. In
                // both cases the connection is then reset, and any exception, such as a null
                // workflow, is ignored.
                if (!(mainProcWorkFlow.flashCMd.Id == 0x55))
                {
                    this.NoResponse = 2;
                }

                ResetConnection();
            }
            catch
            {

            }
        }

        public string GetProcessorName(string filePath)
        {
            try
            {
                if (processLoopHexFile == null)
                {
                    processLoopHexFile = new ProcessLoopCardHexFile();
                }

                // The loop-card parser is tried first. The main-processor check runs only when
                // that parser does not return hex_file_OPEN_OK.
                hexResLC = processLoopHexFile.HexFileResult(filePath);

                if (hexResLC != "hex_file_OPEN_OK")
                {
                    extractMainProHexFileInfo = new ExtractMainProHexFileInfo();
                    hexResMP = extractMainProHexFileInfo.VerifyHexFile(filePath);
                }

                if (hexResLC == "hex_file_OPEN_OK")
                {
                    proName = "LoopCard";
                    // proName is set beforehand so GetHexInfo takes the loop-card branch. The file
                    // is accepted only when the entries at index 2 and index 12 are equal.
                    List<object> hexInfo = GetHexInfo();
                    var endAddLC = (uint)hexInfo[2];
                    var verAddLC = (uint)hexInfo[12];
                    // Clearing the extractor makes the next GetHexInfo call build a fresh one.
                    getLoopHexFileInfo = null;
                    if (endAddLC != verAddLC)
                    {
                        proName = "Invalid";
                    }
                }
                else if (hexResMP == "hex_file_OPEN_OK")
                {
                    proName = "MainProcessor";
                }
                else
                {
                    proName = "Invalid";
                }

                return proName;
            }
            catch (Exception)
            {
                // Any exception during classification marks the file Invalid.
                proName = "Invalid";
                return proName;
            }
        }

        List<object> fileList = new List<object>();
        public List<object> GetHexInfo()
        {

            // Clearing empties the list returned by the previous call, so earlier results are not
            // kept across calls. An Invalid file returns an empty list.
            fileList.Clear();
            if (proName == "LoopCard")
            {
                if (getLoopHexFileInfo == null)
                {
                    getLoopHexFileInfo = new ExtractHexFileInfo();
                }
                fileList = getLoopHexFileInfo.ReadHexFile();
            }
            else if (proName == "MainProcessor")
            {
                // This relies on the extractor created in GetProcessorName for the same file.
                fileList = extractMainProHexFileInfo.ExtractAPPBInfo();
            }

            return fileList;
        }

        public void FlasherWorkFlow(bool CommandLine)
        {
            try
            {
                if (proName == "LoopCard")
                {
                    if (LoopWorkFlow == null)
                    {
                        LoopWorkFlow = new FlasherWorkFlow();
                    }

                    WorkFlowEvents();
                    LoopWorkFlow.FlashDevice();
                }
                else if (proName == "MainProcessor")
                {

                    if (mainProcWorkFlow == null)
                    {
                        mainProcWorkFlow = new MainProcWorkFlow();
                    }

                    // The command-line path runs synchronously: attach events, connect, wait one
                    // second, then program.
                    if (CommandLine)
                    {
                        WorkFlowEvents();
                        ConnectPanel();
                        Thread.Sleep(1000);
                        ProgramMainProcessor();
                    }
                    else
                    {
                        // This event-subscription task is not awaited. ProgramMainProcessor starts
                        // only after ConnectPanel's task completes.
                        Task.Factory.StartNew(() =>
                        {
                            WorkFlowEvents();
                        });

                        Task connectPanel = Task.Factory.StartNew(() => ConnectPanel(),
                            System.Threading.CancellationToken.None,
                            TaskCreationOptions.None,
                            TaskScheduler.Default);

                        Thread.Sleep(100);

                        Task.Factory.StartNew(() =>
                        {
                            connectPanel.Wait();
                            ProgramMainProcessor();
                        });
                    }
                }

                if (CommandLine)
                {
                    // Nothing in this class pulses monitor, so Monitor.Wait returns after its
                    // 10-second timeout, and the command-line caller is held for that long.
                    monitor = new object();

                    //lock
                    Monitor.Enter(monitor);

                    //start waiting...
                    Monitor.Wait(monitor, 10000);

                    //unlock the monitor
                    Monitor.Exit(monitor);
                }
            }
            catch (Exception)
            {

            }
        }


        private void WorkFlowEvents()
        {
            if (proName == "LoopCard")
            {
                LoopWorkFlow.ProgressChanged += ProgressChanged;
                LoopWorkFlow.DeviceResponse += DeviceResponse;
            }
            else if (proName == "MainProcessor")
            {
                mainProcWorkFlow.ProgressChanged += ProgressChanged;
            }
        }

        private void ProgramMainProcessor()
        {
            // Program prepares the first packet in Transmitbuffer. If none is produced while the
            // workflow is in WriteRead and a main-processor file was parsed, a single 0x06 byte is
            // sent on the open channel instead.
            mainProcWorkFlow.Program();
            if (extractMainProHexFileInfo != null)
            {
                if (mainProcWorkFlow.Transmitbuffer == null)
                {
                    if (mainProcWorkFlow.trxState == TrxState.WriteRead)
                        if (channel.IsOpen)
                        {
                            Transmitbuffer = new byte[] { 0x06 };
                            channel.Transmit(Transmitbuffer);
                        }
                }
            }

            if (mainProcWorkFlow.Transmitbuffer != null)
            {
                channel.Transmit(mainProcWorkFlow.Transmitbuffer);
                // The buffer is cleared after sending so that the receive handler does not send it
                // again.
                mainProcWorkFlow.Transmitbuffer = null;
            }
        }

        public void ProgressChanged(object sender, EventArgs e)
        {
            try
            {
                if (proName == "LoopCard")
                {
                    // Assigning DataProgress raises FlasherProgressChanged before logging. If
                    // logging fails, for example because ConnectPanel has not yet created
                    // fileLogger, the exception is ignored after the event has already fired.
                    DataProgress = LoopWorkFlow.Progress;
                }
                else if (proName == "MainProcessor")
                {
                    DataProgress = mainProcWorkFlow.FlashProgress;
                }

                fileLogger.RecordLog(LogLevel.Information, "PacketCount " + DataProgress.ToString() + "-:", _fileName);
            }
            catch (Exception)
            {

            }
        }

        public void DeviceResponse(object sender, EventArgs e)
        {
            try
            {
                if (proName == "LoopCard")
                {
                    if (LoopWorkFlow != null)
                    {
                        // Copying the loop workflow's code into NoResponse raises
                        // FlasherDeviceResponse.
                        NoResponse = LoopWorkFlow.NoResponse;
                    }

                    // Dropping the loop-card objects makes the next file build a new workflow,
                    // parser and extractor.
                    LoopWorkFlow = null;
                    processLoopHexFile = null;
                    getLoopHexFileInfo = null;
                }
            }
            catch (Exception)
            {

            }
        }
        #region "Properties & methods"

        protected void OnProgressChanged()
        {
            // Both events are raised with a null sender and empty arguments, so subscribers read
            // the values from DataProgress and NoResponse.
            FlasherProgressChanged?.Invoke(null, EventArgs.Empty);
        }

        protected void OnDeviceResponse()
        {
            FlasherDeviceResponse?.Invoke(null, EventArgs.Empty);
        }

        public int DataProgress
        {
            get { return _dataProgress; }
            set
            {
                _dataProgress = value;
                OnProgressChanged();
            }
        }

        public int NoResponse
        {
            get { return _noResponse; }
            set
            {
                _noResponse = value;
                OnDeviceResponse();
            }
        }

        readonly string _dirName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Prirator Tools\FlasherLogger");
        int writedatacount = 0, readdatacount = 0;
        /// <summary>
        /// Acts only on an open channel. Handlers are detached before closing so no further
        /// callbacks arrive, and the counters are reset. abstractLogger is nulled so the next
        /// ConnectPanel creates a new factory; the channel reference stays until ConnectPanel
        /// replaces it.
        /// </summary>
        public void ResetConnection()
        {
            try
            {
                if (channel != null)
                {
                    if (channel.IsOpen)
                    {
                        GC.Collect();
                        writedatacount = 0;
                        readdatacount = 0;
                        channel.OnTxComplete -= Channel_OnTxComplete;
                        channel.OnRxReceived -= Channel_OnRxReceived;
                        channel.OnChannelFailure -= Channel_OnChannelFailure;
                        channel.CloseConnection();
                        abstractLogger = null;
                    }
                }
            }
            catch
            {

            }
        }

        #endregion
    }
}
