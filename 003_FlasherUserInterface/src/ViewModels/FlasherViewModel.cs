/*
 * Drives the window that loads a hex file and programs it to a device, keeping every on-screen
 * state in FlasherModel properties that the view binds to. A file is picked through a dialog or
 * from a recent-files list; BrowseData records it in an INI file, asks FlasherFlow for the
 * processor name and switches the UI into program mode or an error state. ProgramFileToPanel
 * subscribes DataResponse and ProgressChanged to the current FlasherFlow and starts its workflow,
 * and those handlers turn response codes and progress values into status, colours and visibility.
 * ResetUI returns everything to the browse state and re-arms the one-shot response latch, so a
 * typical cycle is browse, program, then back.
 */
using Flasher.Helper;
using Flasher_UserInterface.Helper;
using Flasher_UserInterface.Models;
using Flasher_UserInterface.Views;
using Flasher_UserInterface.WorkFlowEngine;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Flasher_UserInterface.ViewModels
{
    public class FlasherViewModel : ViewModelBase
    {
        /// <summary>
        /// Workflow object that reads hex files and talks to the device; BrowseData replaces it
        /// with a fresh instance each time an existing file is chosen, so handlers added in
        /// ProgramFileToPanel belong to the instance created by the latest browse.
        /// </summary>
        private FlasherFlow flasherFlow;
        /// <summary>
        /// Last progress value read from flasherFlow.DataProgress; 0 means nothing to show and 101
        /// is treated as a failure marker by ProgressChanged.
        /// </summary>
        private int dataProgress;
        /// <summary>
        /// Hex metadata returned by FlasherFlow.GetHexInfo; for the "MainProcessor" case element 13
        /// is read as the progress bar maximum.
        /// </summary>
        private List<object> fileList = new List<object>();
        /// <summary>
        /// Up to three recent file paths read from INI keys "1" to "3"; timeList below holds the
        /// matching creation times at the same indices.
        /// </summary>
        private List<string> recentFiles = new List<string>();
        private List<string> timeList = new List<string>();
        /// <summary>
        /// Processor name from the hex file; "LoopCard" and "MainProcessor" select the branches in
        /// BrowseData, DisableMode, DataResponse and RunMode, and any other value counts as
        /// invalid.
        /// </summary>
        private string proName = string.Empty;
        private readonly BackgroundWorker worker;
        /// <summary>
        /// INI file holding the recent-file list, under the common application data folder, a fixed
        /// subfolder, then the executing assembly's name and Data\Setting.ini.
        /// </summary>
        private readonly string basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Examplesoft Utilities\" +
                Assembly.GetExecutingAssembly().GetName().Name + @"\Data\Setting.ini");
        /// <summary>
        /// Manual expected beside the executable in the application base directory.
        /// </summary>
        private readonly string manualPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Manual.pdf");
        private int _selectedIndex;
        private object selectedItem;
        private readonly bool NoResponse;
        /// <summary>
        /// One-shot latch for DataResponse: once a nonzero response code is stored here, later
        /// responses are ignored until ResetUI sets it back to 0.
        /// </summary>
        private int previousResponse = 0;
        /// <summary>
        /// Mirrors dataProgress in ProgressChanged and is cleared in ResetUI.
        /// </summary>
        private int tempProgress = 0;

        public FlasherModel FlasherModel { get; set; }
        public HexFileModel HexFileModel { get; set; }
        public RelayCommand CloseUI { get; set; }
        public RelayCommand BrowseCommand { get; set; }
        public RelayCommand HexFileCommand { get; set; }
        public RelayCommand MouseDownCommand { get; set; }
        public RelayCommand ProgramCommand { get; set; }
        public RelayCommand MinimizeUI { get; set; }
        public RelayCommand Ischecked { get; set; }
        public RelayCommand AboutCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand HelpCommand { get; set; }
        public RelayCommand ManualCommand { get; set; }

        /// <summary>
        /// Backing collection for the recent-files grid; ShowHexFiles adds rows to this same
        /// instance, and its own change notifications update the grid without the property setter.
        /// </summary>
        private ObservableCollection<HexFileModel> _hexFileInfo = new ObservableCollection<HexFileModel>();

        /// <summary>
        /// Property -> Constructor
        /// Property -> Initialized FlasherModel Model classes.
        /// Property -> Notification call to Browse command and Click Run command.
        /// </summary>
        public FlasherViewModel()
        {
            // Models and workflow are created first because the command targets and initial state
            // below all write into FlasherModel.
            FlasherModel = new FlasherModel();
            HexFileModel = new HexFileModel();
            flasherFlow = new FlasherFlow();

            // Each bound command forwards to a private handler; the command parameter is ignored
            // by all of them.
            CloseUI = new RelayCommand(Shutdown);
            BrowseCommand = new RelayCommand(BrowseHexFile);
            ProgramCommand = new RelayCommand(ProgramFileToPanel);
            MinimizeUI = new RelayCommand(MinimizeWindow);
            HexFileCommand = new RelayCommand(ShowHexFiles);
            BackCommand = new RelayCommand(ResetUI);
            AboutCommand = new RelayCommand(ShowAboutWindow);
            HelpCommand = new RelayCommand(HelpContext);
            ManualCommand = new RelayCommand(ViewManual);

            // Initial browse state: no files, menu buttons usable, Back disabled and the status
            // and program texts dimmed by a low alpha colour.
            FlasherModel.HexFiles = new string[] { };
            FlasherModel.IsHelpEnabled = true;
            FlasherModel.IsHexFileEnabled = true;
            FlasherModel.IsBackEnabled = false;
            FlasherModel.StatusLbl = Application.Current.Resources["status"].ToString();
            // Freezing makes the converted brush immutable, so WPF skips change tracking and the
            // brush can be read from other threads; the same pattern repeats wherever a brush is
            // built from a hex string.
            FlasherModel.StatusTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.StatusTextForeground.Freeze();
            FlasherModel.ProgTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.ProgTextForeground.Freeze();
            FlasherModel.BrowseTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            FlasherModel.BrowseTextForeground.Freeze();
            FlasherModel.IsBtnBrowseEnabled = true;
            FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.BackPathFill.Freeze();

            worker = new BackgroundWorker();
        }

        /// <summary>
        /// Copies a BackgroundWorker progress percentage straight into the bound progress bar
        /// value.
        /// </summary>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            FlasherModel.ProgressBarValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Reports the current dataProgress through the worker, which raises ProgressChanged on the
        /// thread that started it.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            worker.ReportProgress(dataProgress);

        }
        /// <summary>
        /// Method -> View Manual
        /// </summary>
        /// <param name="obj"> Send parameter as object </param>
        private void ViewManual(object obj)
        {
            // The manual opens only if the PDF exists; otherwise a localized "file not found"
            // message is shown.
            if (File.Exists(manualPath))
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(manualPath);
                Process.Start(processStartInfo);
            }
            else
            {
                // MessageBoxImage.Hand shows the standard error icon.
                MessageBox.Show(Application.Current.Resources["file_not_found"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Method -> Help Context
        /// </summary>
        /// <param name="obj"> Send parameter as object </param>
        private void HelpContext(object obj)
        {
            // Help only moves the menu highlight to the About button.
            highLightButton("About");
        }
        /// <summary>
        /// Method -> Reset property values on the form.
        /// </summary>
        /// <param name="obj"> Send parameter as object </param>
        private void ResetUI(object obj)
        {
            // Restores the browse state: browse button active, program button dimmed, file name
            // cleared and run, progress and status areas collapsed.
            FlasherModel.BrowseBackground = "#424242";
            FlasherModel.BrowsePathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#356A90");
            FlasherModel.BrowsePathFill.Freeze();
            FlasherModel.ProgPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
            FlasherModel.ProgPathFill.Freeze();
            FlasherModel.ProgBackground = "#39424242";
            FlasherModel.FilePathName = string.Empty;
            FlasherModel.IsVisibleRunMode = Visibility.Collapsed;
            FlasherModel.IsVisibleProgress = Visibility.Collapsed;
            FlasherModel.IsVisibleStatus = Visibility.Collapsed;
            FlasherModel.IsHelpEnabled = true;
            FlasherModel.IsHexFileEnabled = true;
            // Progress counters go back to 0 so the next run starts with an empty bar and
            // ProgressChanged does not carry an old value.
            dataProgress = 0;
            FlasherModel.ProgressBarValue = 0;
            FlasherModel.ProgLBL = " ";
            FlasherModel.IsBtnBrowseEnabled = true;
            FlasherModel.IsVisibleStatus = Visibility.Collapsed;
            FlasherModel.IsVisibleStatusFail = Visibility.Collapsed;
            FlasherModel.IsVisibleStatusDefault = Visibility.Visible;
            FlasherModel.StatusLbl = Application.Current.Resources["status"].ToString();
            FlasherModel.StatusTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.StatusTextForeground.Freeze();
            FlasherModel.ProgTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.ProgTextForeground.Freeze();
            FlasherModel.BrowseTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            FlasherModel.BrowseTextForeground.Freeze();
            FlasherModel.IsVisibleProgMode = Visibility.Collapsed;
            FlasherModel.IsVisibleLoopCardMode = Visibility.Collapsed;
            FlasherModel.IsBackEnabled = false;
            tempProgress = 0;
            // Clearing the connection image and text also matters for DisplayMode, which hides
            // progress when ConnectionStatus still says no response or disconnected.
            FlasherModel.ConImagePath = "";
            FlasherModel.ConnectionStatus = "";
            FlasherModel.IsAboutView = false;
            highLightButton("Back");
            // Re-arms DataResponse so the next programming run can report its response code.
            previousResponse = 0;
            FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.BackPathFill.Freeze();
            // Removes DataResponse from the current workflow so a later ProgramFileToPanel call
            // does not add a second copy of it.
            flasherFlow.FlasherDeviceResponse -= DataResponse;
        }
        private void ShowAboutWindow(object obj)
        {
            // IsAboutView stays true after the dialog closes until ResetUI clears it.
            FlasherModel.IsAboutView = true;
            AboutView aboutView = new AboutView
            {
                Topmost = true,
                Owner = Application.Current.MainWindow
            };
            // ShowDialog is modal, so this command does not return until the About window is
            // closed; setting Owner keeps the dialog above the main window.
            aboutView.ShowDialog();
        }

        private void SelectHexFile()
        {
            // Program mode is set before BrowseData so that, if the file is invalid or missing,
            // BrowseData's error state overwrites it rather than the reverse.
            EnableProgramMode();
            BrowseData();
            // After a recent file is picked, the list is hidden and the connection bar shown
            // again.
            FlasherModel.IsVisibleConBar = Visibility.Visible;
            FlasherModel.IsVisibleShowFiles = Visibility.Hidden;
        }
        /// <summary>
        /// Method -> Show recently used hex files.
        /// </summary>
        /// <param name="obj"> Send parameter as object </param>
        private void ShowHexFiles(object obj)
        {
            try
            {
                // Opens the recent-files list, or closes it again if it is already open.
                highLightButton("Hex");
                // Second press: the list is visible, so it is hidden, the highlight cleared and
                // the connection bar restored.
                if (FlasherModel.IsVisibleShowFiles == Visibility.Visible)
                {
                    highLightButton("Reset");
                    FlasherModel.IsVisibleConBar = Visibility.Visible;
                    FlasherModel.IsVisibleShowFiles = Visibility.Hidden;
                    return;
                }
                // The list is rebuilt from the INI file on every opening, so entries written by
                // ReadWriteINI since the last view appear.
                UpdateRecentHex();
                FlasherModel.IsVisibleConBar = Visibility.Hidden;
                FlasherModel.IsVisibleShowFiles = Visibility.Visible;
                // recentFiles holds either zero or exactly three entries, because UpdateRecentHex
                // adds all three keys together or none, so indices 0 to 2 are valid once Count is
                // above 0.
                if (recentFiles.Count > 0)
                {
                    // Empty slots are skipped, so an INI with only key "1" filled gives a single
                    // row.
                    if (recentFiles[0] != "") HexFileInfo.Add(new HexFileModel { HexFile = Path.GetFileName(recentFiles[0]), HexPathName = recentFiles[0], Time = timeList[0] });
                    if (recentFiles[1] != "") HexFileInfo.Add(new HexFileModel { HexFile = Path.GetFileName(recentFiles[1]), HexPathName = recentFiles[1], Time = timeList[1] });
                    if (recentFiles[2] != "") HexFileInfo.Add(new HexFileModel { HexFile = Path.GetFileName(recentFiles[2]), HexPathName = recentFiles[2], Time = timeList[2] });
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Loads the three recent paths from the INI file and builds their time list.
        /// </summary>
        private void UpdateRecentHex()
        {
            // All three collections are cleared first; without this, each reopening of the list
            // would append duplicate rows.
            recentFiles.Clear();
            timeList.Clear();
            HexFileInfo.Clear();
            HexFileIni hexFileIni = new HexFileIni(basePath);
            // Keys are read only if at least one of "1", "2" or "3" exists, so a fresh INI leaves
            // recentFiles empty and ShowHexFiles adds no rows.
            if ((hexFileIni.KeyExists("1") || hexFileIni.KeyExists("2")) || hexFileIni.KeyExists("3"))
            {
                string HexFile01 = hexFileIni.Read("1");
                string HexFile02 = hexFileIni.Read("2");
                string HexFile03 = hexFileIni.Read("3");

                recentFiles.Add(HexFile01);
                recentFiles.Add(HexFile02);
                recentFiles.Add(HexFile03);

                // Times are built only after all three paths are in place, because UpdateHexGrid
                // indexes recentFiles 0 to 2.
                UpdateHexGrid();
            }
        }
        /// <summary>
        /// Method -> Setting date and time for HEX files.
        /// </summary>
        private void UpdateHexGrid()
        {
            // Builds exactly three time strings, one per slot, formatted with the current
            // culture's default DateTime format.
            for (int i = 0; i <= 2; i++)
            {
                if (recentFiles[i] != "")
                {
                    FileInfo finfo = new FileInfo(recentFiles[i]);
                    DateTime dateTime = finfo.CreationTime;
                    timeList.Add(dateTime.ToString());
                }
                else
                {
                    // An empty placeholder keeps timeList index-aligned with recentFiles, so
                    // recentFiles[2] still pairs with timeList[2] when slot 2 is empty.
                    timeList.Add("");
                }
            }
        }
        /// <summary>
        /// Method -> Program the hex file with Flasher protocol.
        /// </summary>
        /// <param name="obj"> Send parameter as object </param>
        private void ProgramFileToPanel(object obj)
        {
            // Starts programming the loaded file: locks the UI, subscribes the response and
            // progress handlers, then runs the workflow.
            try
            {
                highLightButton("Reset");
                // DisplayMode locks the menu and shows the progress area before any progress event
                // can arrive.
                DisplayMode();

                FlasherModel.ProgBackground = "#39424242";
                FlasherModel.IsBtnProgEnabled = false;
                FlasherModel.BrowsePathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
                FlasherModel.BrowsePathFill.Freeze();
                // Handlers are attached just before the workflow starts so that responses and
                // progress raised during FlasherWorkFlow reach this view model.
                flasherFlow.FlasherDeviceResponse += DataResponse;
                flasherFlow.FlasherProgressChanged += ProgressChanged;
                // After this call returns, its outcome is read from flasherFlow.NoResponse.
                flasherFlow.FlasherWorkFlow(false);
                // Codes 1 to 4 are failures already shown by DataResponse; any other value,
                // including 0, marks the panel as connected.
                if (flasherFlow.NoResponse != 1 && flasherFlow.NoResponse != 2 && flasherFlow.NoResponse != 3 && flasherFlow.NoResponse != 4)
                {
                    FlasherModel.ConImagePath = "\\Resources\\Images\\UsbConBlack.png";
                    FlasherModel.ConnectionStatus = Application.Current.Resources["panel_connected"].ToString();
                    FlasherModel.PathForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#3FA443");
                    FlasherModel.PathForeground.Freeze();
                    FlasherModel.ConnForeground = Brushes.Green;
                }
            }
            catch (Exception)
            {
                // Any exception from starting the workflow is shown as a disconnected panel, and
                // DisableMode hides the progress area for the loaded processor type.
                FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                FlasherModel.ConnectionStatus = Application.Current.Resources["panel_disconnected"].ToString();
                FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                FlasherModel.ConnForeground.Freeze();
                DisableMode();
            }
        }
        /// <summary>
        /// Puts the UI into programming display: menu disabled, progress visible and both mode
        /// panels collapsed.
        /// </summary>
        private void DisplayMode()
        {
            FlasherModel.IsHelpEnabled = false;
            FlasherModel.IsHexFileEnabled = false;
            FlasherModel.IsBackEnabled = false;
            FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.BackPathFill.Freeze();
            FlasherModel.IsVisibleProgress = Visibility.Visible;
            FlasherModel.IsVisibleProgMode = Visibility.Collapsed;
            FlasherModel.IsVisibleLoopCardMode = Visibility.Collapsed;
            FlasherModel.ProgPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
            FlasherModel.ProgPathFill.Freeze();
            FlasherModel.ProgBackground = "#39424242";
            FlasherModel.ProgTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.ProgTextForeground.Freeze();
            // If the previous attempt ended as no response or disconnected, the stale
            // ConnectionStatus hides the progress bar again; the comparison uses the localized
            // resource text, not a code.
            if (FlasherModel.ConnectionStatus == Application.Current.Resources["no_response"].ToString() || FlasherModel.ConnectionStatus == Application.Current.Resources["panel_disconnected"].ToString())
            {
                FlasherModel.IsVisibleProgress = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Hides the areas for the current processor type after a failure; for any other proName
        /// nothing changes.
        /// </summary>
        private void DisableMode()
        {
            if (proName == "LoopCard")
            {
                FlasherModel.IsVisibleProgress = Visibility.Collapsed;
            }
            else if (proName == "MainProcessor")
            {
                FlasherModel.IsVisibleProgMode = Visibility.Collapsed;
                FlasherModel.IsVisibleProgress = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Method -> Read the processor name from hex file.
        /// </summary>
        private void BrowseData()
        {
            try
            {
                // A missing file goes straight to the error state, and the INI file is left
                // untouched.
                if (!File.Exists(FlasherModel.FilePathName))
                {
                    FlasherModel.StatusLbl = Application.Current.Resources["file_not_found"].ToString();
                    HexFileError();
                    return;
                }
                // A fresh workflow instance per browse, so state read from an earlier hex file is
                // not reused.
                flasherFlow = new FlasherFlow();
                // The recent list is updated with the full path before the name is checked, so
                // even a file later judged invalid enters the INI list.
                ReadWriteINI();

                proName = flasherFlow.GetProcessorName(FlasherModel.FilePathName);

                FlasherModel.FilePathName = Path.GetFileName(FlasherModel.FilePathName);

                fileList.Clear();

                // The processor name picks the UI mode; both known types enable program mode and
                // set the maximum progress value.
                switch (proName)
                {
                    case "LoopCard":
                        FlasherModel.PathForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#3FA443");
                        FlasherModel.PathForeground.Freeze();
                        fileList = flasherFlow.GetHexInfo();
                        FlasherModel.IsVisibleLoopCardMode = Visibility.Visible;
                        EnableProgramMode();
                        // LoopCard uses a fixed maximum of 50, so ProgressChanged reports success
                        // once DataProgress reaches 50.
                        FlasherModel.ProgBarMax = 50;
                        break;
                    case "MainProcessor":
                        FlasherModel.PathForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#3FA443");
                        FlasherModel.PathForeground.Freeze();
                        fileList = flasherFlow.GetHexInfo();
                        // The maximum is unboxed from element 13; a list shorter than 14 items or
                        // a non-int element throws, and the general catch below then shows "hex
                        // file invalid".
                        FlasherModel.ProgBarMax = (int)fileList[13];
                        FlasherModel.IsVisibleProgMode = Visibility.Visible;
                        EnableProgramMode();
                        break;
                    case "Invalid":
                    // Any name other than the two known types is handled as an invalid file: red
                    // path text, failure status, only the Back button usable.
                    default:
                        FlasherModel.FilePathName = Path.GetFileName(FlasherModel.FilePathName);
                        FlasherModel.PathForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#F44336");
                        FlasherModel.PathForeground.Freeze();
                        FlasherModel.IsVisibleStatus = Visibility.Collapsed;
                        FlasherModel.IsVisibleStatusFail = Visibility.Visible;
                        FlasherModel.StatusLbl = Application.Current.Resources["hex_file_invalid"].ToString();
                        FlasherModel.StatusTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#F44336");
                        FlasherModel.StatusTextForeground.Freeze();
                        FlasherModel.IsBackEnabled = true;
                        FlasherModel.IsHexFileEnabled = false;
                        FlasherModel.ProgBackground = "#39424242";
                        FlasherModel.ProgPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
                        FlasherModel.ProgPathFill.Freeze();
                        FlasherModel.IsBtnProgEnabled = false;
                        FlasherModel.ProgTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
                        FlasherModel.ProgTextForeground.Freeze();
                        FlasherModel.BrowseBackground = "#39424242";
                        FlasherModel.BrowsePathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
                        FlasherModel.BrowsePathFill.Freeze();
                        FlasherModel.IsBtnBrowseEnabled = false;
                        FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
                        FlasherModel.BackPathFill.Freeze();
                        break;
                }
            }
            catch (FileNotFoundException)
            {
                FlasherModel.StatusLbl = Application.Current.Resources["file_not_found"].ToString();
                HexFileError();
            }
            catch (Exception)
            {
                FlasherModel.StatusLbl = Application.Current.Resources["hex_file_invalid"].ToString();
                HexFileError();
            }
        }
        /// <summary>
        /// Shared error state for missing or unreadable files; unlike the invalid-file branch in
        /// BrowseData it also collapses both mode panels, leaving only Back enabled.
        /// </summary>
        private void HexFileError()
        {
            FlasherModel.FilePathName = Path.GetFileName(FlasherModel.FilePathName);
            FlasherModel.PathForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#F44336");
            FlasherModel.PathForeground.Freeze();
            FlasherModel.IsVisibleStatus = Visibility.Collapsed;
            FlasherModel.IsVisibleStatusFail = Visibility.Visible;
            FlasherModel.StatusTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#F44336");
            FlasherModel.StatusTextForeground.Freeze();
            FlasherModel.IsVisibleProgMode = Visibility.Collapsed;
            FlasherModel.IsVisibleLoopCardMode = Visibility.Collapsed;
            FlasherModel.IsBackEnabled = true;
            FlasherModel.IsHexFileEnabled = false;
            FlasherModel.IsBtnProgEnabled = false;
            FlasherModel.ProgTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.ProgTextForeground.Freeze();
            FlasherModel.ProgPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
            FlasherModel.ProgPathFill.Freeze();
            FlasherModel.ProgBackground = "#39424242";
            FlasherModel.BrowseBackground = "#39424242";
            FlasherModel.BrowsePathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
            FlasherModel.BrowsePathFill.Freeze();
            FlasherModel.IsBtnBrowseEnabled = false;
            FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            FlasherModel.BackPathFill.Freeze();
        }
        /// <summary>
        /// Method -> Update INI file.
        /// </summary>
        private void ReadWriteINI()
        {
            // Maintains a three-slot most-recent-first list in the INI file under keys "1" to "3",
            // plus "State" and "Count" bookkeeping; FilePathName must still hold the full path
            // when this runs.
            bool freeKeyFound = false, fileNotRecent = false;
            int recentIndex;
            HexFileIni hexFileIni = new HexFileIni(basePath);
            string FileName_Ini01 = hexFileIni.Read("1");
            string FileName_Ini02 = hexFileIni.Read("2");
            string FileName_Ini03 = hexFileIni.Read("3");

            // Fills the first missing key, if any; if all three keys exist, freeKeyFound ends
            // false and the full-list branch further down handles a new path.
            for (int i = 1; i <= 3; i++)
            {
                if (!hexFileIni.KeyExists(i.ToString()))
                {
                    // The path is written into the free slot only if it is not already in one of
                    // the three entries, which avoids duplicates.
                    if (FileName_Ini01 != FlasherModel.FilePathName && FileName_Ini02 != FlasherModel.FilePathName && FileName_Ini03 != FlasherModel.FilePathName)
                    {
                        hexFileIni.Write(i.ToString(), FlasherModel.FilePathName);
                    }

                    // State records which slot was filled last; if State already exists it is
                    // replaced and Count is set to "1".
                    if (!hexFileIni.KeyExists("State"))
                    {
                        hexFileIni.Write("State", i.ToString());
                    }
                    else
                    {
                        hexFileIni.DeleteKey("State");
                        hexFileIni.Write("State", i.ToString());
                        hexFileIni.Write("Count", "1");
                    }

                    freeKeyFound = true;
                    break;
                }
                else
                {
                    freeKeyFound = false;
                }
            }

            // Read the path values from INI file
            string recentFile1 = hexFileIni.Read("1");
            string recentFile2 = hexFileIni.Read("2");
            string recentFile3 = hexFileIni.Read("3");
            // Re-read after the possible write, so a path just placed in a free slot counts as
            // recent and is moved to the front below.
            if (recentFile1 != FlasherModel.FilePathName && recentFile2 != FlasherModel.FilePathName && recentFile3 != FlasherModel.FilePathName)
            {
                fileNotRecent = true;
            }

            string state = hexFileIni.Read("State");

            // Move-to-front for a path already in the list: the matched entry goes to slot 1 and
            // the entries before it shift down one.
            if (!fileNotRecent)
            {
                if (CompareFiles(recentFile1, FlasherModel.FilePathName))
                {
                    recentIndex = 1;
                }
                else if (CompareFiles(recentFile2, FlasherModel.FilePathName))
                {
                    recentIndex = 2;
                }

                else
                {
                    recentIndex = 3;
                }


                // Example: slots a, b, c; choosing c gives c, a, b; choosing b gives b, a, c;
                // choosing a rewrites a, b, c unchanged.
                switch (recentIndex)
                {
                    case 1:
                        hexFileIni.Write("1", recentFile1);
                        hexFileIni.Write("2", recentFile2);
                        hexFileIni.Write("3", recentFile3);
                        break;
                    case 2:
                        hexFileIni.Write("1", recentFile2);
                        hexFileIni.Write("2", recentFile1);
                        hexFileIni.Write("3", recentFile3);
                        break;
                    case 3:
                        hexFileIni.Write("1", recentFile3);
                        hexFileIni.Write("2", recentFile1);
                        hexFileIni.Write("3", recentFile2);
                        break;
                }
            }

            // Only when all three keys were already present and the path is new: the new path
            // takes slot 1, the old 1 and 2 shift down and the old slot 3 is dropped.
            if (!freeKeyFound & fileNotRecent)
            {
                // All three cases write the same slot order; they differ only in advancing State
                // cyclically 1 to 2, 2 to 3 and 3 to 1.
                switch (state)
                {
                    case "1":
                        state = "2";
                        hexFileIni.Write("1", FlasherModel.FilePathName);
                        hexFileIni.Write("2", recentFile1);
                        hexFileIni.Write("3", recentFile2);
                        break;
                    case "2":
                        state = "3";
                        hexFileIni.Write("1", FlasherModel.FilePathName);
                        hexFileIni.Write("2", recentFile1);
                        hexFileIni.Write("3", recentFile2);
                        break;
                    case "3":
                        state = "1";
                        hexFileIni.Write("1", FlasherModel.FilePathName);
                        hexFileIni.Write("2", recentFile1);
                        hexFileIni.Write("3", recentFile2);
                        break;
                };

                hexFileIni.Write("State", state);
                // Count is set to "0" after a full-list insert, where the free-slot path sets it
                // to "1"; this code only writes Count and never reads it.
                hexFileIni.Write("Count", "0");
            }
        }

        /// <summary>
        /// Method -> Compare values.
        /// </summary>
        /// <param name="file1"> Send parameter as string </param>
        /// <param name="file2"> Send parameter as string </param>
        /// <returns></returns>
        private bool CompareFiles(string file1, string file2)
        {
            // Plain string equality, which is ordinal and case-sensitive, so paths that differ
            // only in letter case count as different entries.
            if (file1 == file2)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Method -> Browse hex file from OpenDialog box.
        /// </summary>
        /// <param name="obj"> Send parameter as object </param>
        private void BrowseHexFile(object obj)
        {
            // Lets the user pick a single .hex file and loads it.
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "HEX Files (*.hex)|*.hex"
            };
            bool? result = openFileDialog.ShowDialog();
            // Only an explicit false (Cancel) aborts; FilePathName is set to the full chosen path
            // before BrowseData, which relies on it.
            if (result == false) return;
            FlasherModel.FilePathName = openFileDialog.FileName;
            // BrowseData sets program mode or the error state; the recent list is then hidden and
            // the menu highlight cleared.
            BrowseData();
            FlasherModel.IsVisibleShowFiles = Visibility.Collapsed;
            FlasherModel.IsVisibleConBar = Visibility.Visible;
            highLightButton("Reset");
        }
        /// <summary>
        /// Switches from the browse step to the program step: Browse dims and disables, Program
        /// brightens and enables, Back turns on, Help and the recent list turn off.
        /// </summary>
        private void EnableProgramMode()
        {
            FlasherModel.BrowseBackground = "#39424242";
            FlasherModel.ProgBackground = "#424242";
            FlasherModel.BrowsePathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#0C356A90");
            FlasherModel.BrowsePathFill.Freeze();
            FlasherModel.ProgPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#356A90");
            FlasherModel.ProgPathFill.Freeze();
            FlasherModel.IsBtnBrowseEnabled = false;
            FlasherModel.IsBtnProgEnabled = true;
            FlasherModel.IsBackEnabled = true;
            FlasherModel.BrowseTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#20FFFFFF");
            FlasherModel.BrowseTextForeground.Freeze();
            FlasherModel.ProgTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            FlasherModel.ProgTextForeground.Freeze();
            FlasherModel.IsHelpEnabled = false;
            FlasherModel.IsHexFileEnabled = false;
            FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            FlasherModel.BackPathFill.Freeze();
        }
        /// <summary>
        /// Method -> Exit the Flasher program
        /// </summary>
        /// <param name="parameter"> Send parameter as object </param>
        public void Shutdown(object parameter)
        {
            // Ends the application with exit code 0.
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Method -> Update the status response from Protocol.
        /// </summary>
        /// <param name="sender"> Send parameter as object </param>
        /// <param name="e"> Send parameter as EventArgs </param>
        private void DataResponse(object sender, EventArgs e)
        {
            try
            {
                // Only the first nonzero response after a reset is shown; later events return at
                // once so a second code cannot overwrite the first.
                if (previousResponse != 0)
                {
                    return;
                }
                int NoResponseFlag = flasherFlow.NoResponse;
                previousResponse = NoResponseFlag;
                if (proName == "MainProcessor")
                {
                    // For MainProcessor the workflow connection is reset on every handled
                    // response, before the code is mapped.
                    flasherFlow.ResetConnection();
                }
                FlasherModel.IsBackEnabled = true;
                // Predefined Brushes members are already frozen, so no Freeze call is needed here,
                // unlike the brushes converted from strings.
                FlasherModel.BackPathFill = Brushes.White;
                // Maps the workflow's NoResponse code to UI text by resource key: 1 panel not
                // connected, 2 disconnected with programming failed, 3 no response, 4 no response
                // with a failed status; other values change only the Back button.
                switch (NoResponseFlag)
                {
                    case 1:
                        FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                        FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                        FlasherModel.ConnForeground.Freeze();
                        FlasherModel.ConnectionStatus = Application.Current.Resources["panel_not_connected"].ToString();
                        FlasherModel.IsVisibleProgress = Visibility.Collapsed;
                        break;
                    case 2:
                        FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                        FlasherModel.ConnForeground = Brushes.DarkRed;
                        FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                        FlasherModel.ConnForeground.Freeze();
                        FlasherModel.ConnectionStatus = Application.Current.Resources["panel_disconnected"].ToString();
                        FlasherModel.IsVisibleStatus = Visibility.Collapsed;
                        FlasherModel.IsVisibleStatusFail = Visibility.Visible;
                        FlasherModel.StatusTextForeground = Brushes.IndianRed;
                        FlasherModel.StatusLbl = Application.Current.Resources["failed"].ToString();
                        FlasherModel.PbarForeground = Brushes.Red;
                        FlasherModel.ProgLBL = Application.Current.Resources["programming_failed"].ToString();

                        break;
                    case 3:
                        FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                        FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                        FlasherModel.ConnForeground.Freeze();
                        FlasherModel.ConnectionStatus = Application.Current.Resources["no_response"].ToString();
                        FlasherModel.IsVisibleProgress = Visibility.Collapsed;
                        break;
                    case 4:
                        FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                        FlasherModel.ConnForeground = Brushes.Firebrick;
                        FlasherModel.ConnectionStatus = Application.Current.Resources["no_response"].ToString();
                        FlasherModel.IsVisibleProgress = Visibility.Collapsed;
                        FlasherModel.IsVisibleStatus = Visibility.Collapsed;
                        FlasherModel.IsVisibleStatusFail = Visibility.Visible;
                        FlasherModel.StatusTextForeground = Brushes.IndianRed;
                        FlasherModel.StatusLbl = Application.Current.Resources["failed"].ToString();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Method -> Update the value of the Progress bar.
        /// </summary>
        /// <param name="sender"> Send parameter as object </param>
        /// <param name="e"> Send parameter as EventArgs </param>
        private void ProgressChanged(object sender, EventArgs e)
        {
            try
            {
                // Pulls the current value from the workflow rather than the event arguments.
                dataProgress = flasherFlow.DataProgress;
                tempProgress = dataProgress;
                // 101 is handled as a failure marker: failed status, the commission_mode label, a
                // disconnected panel and Back enabled, with the bar left where it was.
                if (dataProgress == 101)
                {
                    FlasherModel.IsVisibleStatus = Visibility.Collapsed;
                    FlasherModel.IsVisibleStatusFail = Visibility.Visible;
                    FlasherModel.StatusTextForeground = Brushes.IndianRed;
                    FlasherModel.StatusLbl = Application.Current.Resources["failed"].ToString();
                    FlasherModel.PbarForeground = Brushes.Red;
                    FlasherModel.ProgLBL = Application.Current.Resources["commission_mode"].ToString();
                    FlasherModel.IsBackEnabled = true;
                    FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
                    FlasherModel.BackPathFill.Freeze();
                    FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                    FlasherModel.ConnForeground.Freeze();
                    FlasherModel.ConnectionStatus = Application.Current.Resources["panel_disconnected"].ToString();
                    FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                    return;
                }
                // 0 is skipped so the bar does not change before real progress arrives.
                if (dataProgress != 101 && dataProgress != 0)
                {

                    // The bar shows one more than the reported value, so DataProgress 49 shows 50.
                    FlasherModel.ProgressBarValue = dataProgress + 1;

                    FlasherModel.PbarForeground = Brushes.Green;
                    FlasherModel.ProgLBL = Application.Current.Resources["programming"].ToString();
                    // Completion when the value reaches ProgBarMax: with LoopCard's 50,
                    // DataProgress 50 sets the bar to 51 and shows success, while 49 shows only 50
                    // and continues.
                    if (dataProgress >= FlasherModel.ProgBarMax)
                    {
                        FlasherModel.IsVisibleStatus = Visibility.Visible;
                        FlasherModel.StatusLbl = Application.Current.Resources["success"].ToString();
                        FlasherModel.StatusTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#3FA443");
                        FlasherModel.StatusTextForeground.Freeze();
                        FlasherModel.ProgLBL = Application.Current.Resources["programming_completed"].ToString();
                        FlasherModel.IsBackEnabled = true;
                        FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
                        FlasherModel.BackPathFill.Freeze();
                        FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                        FlasherModel.ConnForeground.Freeze();
                        FlasherModel.ConnectionStatus = Application.Current.Resources["panel_disconnected"].ToString();
                        FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
                        RunMode();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while updating shows the panel as disconnected but leaves the
                // progress and status text unchanged.
                FlasherModel.ConnForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#b71c1c");
                FlasherModel.ConnForeground.Freeze();
                FlasherModel.ConnectionStatus = Application.Current.Resources["panel_disconnected"].ToString();
                FlasherModel.ConImagePath = "\\Resources\\Images\\UsbDisBlack.png";
            }
        }

        private void UpdateProgress()
        {
            // Shows the success state and run mode, the same as the completion branch of
            // ProgressChanged but without touching the connection status.
            FlasherModel.IsVisibleStatus = Visibility.Visible;
            FlasherModel.StatusLbl = Application.Current.Resources["success"].ToString();
            FlasherModel.StatusTextForeground = (SolidColorBrush)new BrushConverter().ConvertFromString("#3FA443");
            FlasherModel.StatusTextForeground.Freeze();
            FlasherModel.ProgLBL = Application.Current.Resources["programming_completed"].ToString();
            FlasherModel.IsBackEnabled = true;
            FlasherModel.BackPathFill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF");
            FlasherModel.BackPathFill.Freeze();
            RunMode();
        }

        private void UpdateProgressBar()
        {
            // Dispatcher.Invoke runs the update on the UI thread and blocks the caller until it is
            // done, so it can be called from a worker thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                FlasherModel.ProgressBarValue =((dataProgress) + 1);

                FlasherModel.PbarForeground = Brushes.Green;
                FlasherModel.ProgLBL = Application.Current.Resources["programming"].ToString();
            });

        }

        private void RunMode()
        {
            // Run mode is shown only for MainProcessor; for LoopCard the layout stays as it is
            // after success.
            if (proName == "MainProcessor")
            {
                FlasherModel.IsVisibleRunMode = Visibility.Visible;
                FlasherModel.IsVisibleProgMode = Visibility.Collapsed;
            }
        }

        private async Task Update()
        {
            // Waits 100 ms without blocking, then applies the same bar update as ProgressChanged;
            // the await resumes on the captured context, so a call from the UI thread updates
            // bindings there.
            await Task.Delay(100);
            FlasherModel.ProgressBarValue = dataProgress + 1;
            FlasherModel.PbarForeground = Brushes.Green;
            FlasherModel.ProgLBL = Application.Current.Resources["programming"].ToString();
        }
        /// <summary>
        /// Method -> Highlight the selected button from the menu bar.
        /// </summary>
        /// <param name="highlight"> Send parameter as string </param>
        public void highLightButton(string highlight)
        {
            // Sets the menu button backgrounds so that at most one of Recent or About is
            // highlighted; "Back" and "Reset" clear all three, and any other string changes
            // nothing.
            switch (highlight)
            {
                case "Back":
                    FlasherModel.BtnBackBackground = Brushes.Transparent;
                    FlasherModel.BtnAboutBackground = Brushes.Transparent;
                    FlasherModel.BtnRecBackground = Brushes.Transparent;
                    break;
                case "Hex":
                    FlasherModel.BtnRecBackground = Brushes.DarkSlateBlue;
                    FlasherModel.BtnBackBackground = Brushes.Transparent;
                    FlasherModel.BtnAboutBackground = Brushes.Transparent;
                    break;
                case "About":
                    FlasherModel.BtnBackBackground = Brushes.Transparent;
                    FlasherModel.BtnAboutBackground = Brushes.DarkSlateBlue;
                    FlasherModel.BtnRecBackground = Brushes.Transparent;
                    break;
                case "Reset":
                    FlasherModel.BtnBackBackground = Brushes.Transparent;
                    FlasherModel.BtnAboutBackground = Brushes.Transparent;
                    FlasherModel.BtnRecBackground = Brushes.Transparent;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Method -> Minimize the Flasher program.
        /// </summary>
        /// <param name="parameter"> Send parameter as object </param>
        public void MinimizeWindow(object parameter)
        {
            // Queued at Background priority, so the window state changes after pending
            // higher-priority dispatcher work, and the command returns at once.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => FlasherModel.CurWindowState = WindowState.Minimized));
        }

        /// <summary>
        /// Property -> Bind the data and path from ini file to the DataGrid.
        /// </summary>
        public ObservableCollection<HexFileModel> HexFileInfo
        {
            get { return _hexFileInfo; }
            set
            {
                // Replacing the whole collection raises the notification so the grid rebinds;
                // adding to the existing collection needs no call here.
                _hexFileInfo = value;
                RaisePropertyChanged("HexFileInfo");
            }
        }

        /// <summary>
        /// Property -> Get and set the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                // -1, which a WPF selector reports when nothing is selected, for example after
                // HexFileInfo is cleared, is stored but loads no file and raises no notification.
                if (SelectedIndex != -1)
                {
                    // The index must be within HexFileInfo, or the indexer throws; the chosen
                    // row's full path is passed on to BrowseData through SelectHexFile.
                    FlasherModel.FilePathName = HexFileInfo[SelectedIndex].HexPathName;
                    SelectHexFile();
                    RaisePropertyChanged("SelectedIndex");
                }
            }
        }
        /// <summary>
        /// Property -> Selected item stored in object class it allows to punch diff datatypes (int,string,char).
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Reference comparison, so re-selecting the same item does nothing and a new
                // object with equal content still counts as a change.
                if (value != selectedItem)
                {
                    selectedItem = value;
                    // Only HexFileModel rows start a load; any other value is just stored and
                    // announced.
                    if (selectedItem is HexFileModel)
                    {
                        HexFileModel hexFileModel = selectedItem as HexFileModel;
                        FlasherModel.FilePathName = hexFileModel.HexPathName;
                        SelectHexFile();
                        highLightButton("Reset");
                    }
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
    }
}
