/*
 * Holds the main window's display state as bindable properties: colors, texts, visibilities,
 * enabled flags, the window state and progress bar values. Every setter stores the value and then
 * raises PropertyChanged through ViewModelBase, even when the value is unchanged, so each
 * assignment refreshes whatever is bound to it. The string passed to RaisePropertyChanged must
 * match the property name exactly; a renamed property with an unchanged string would stop updating
 * its bindings.
 */
using Flasher_UserInterface.Helper;
using System.Windows;
using System.Windows.Media;

namespace Flasher_UserInterface.Models
{
    /// <summary>
    /// State of the main view: each property notifies the view when it changes.
    /// </summary>
    public class FlasherModel : ViewModelBase
    {
        /// <summary>
        /// The brush-typed colors have no initial value and stay null until they are set.
        /// </summary>
        private SolidColorBrush backPathFill;
        public SolidColorBrush BackPathFill
        {
            get { return backPathFill; }
            // The field is stored before the event is raised, so a handler that reads the property
            // sees the new value; every setter below keeps this order.
            set { backPathFill = value; RaisePropertyChanged("BackPathFill"); }
        }

        /// <summary>
        /// Kept as a hex color string with an initial value, unlike the brush-typed colors in this
        /// class.
        /// </summary>
        private string browseBackground = "#424242";
        public string BrowseBackground
        {
            get { return browseBackground; }
            set { browseBackground = value; RaisePropertyChanged("BrowseBackground"); }
        }

        private SolidColorBrush browsePathFill;
        public SolidColorBrush BrowsePathFill
        {
            get { return browsePathFill; }
            set { browsePathFill = value; RaisePropertyChanged("BrowsePathFill"); }
        }

        private SolidColorBrush browseTextForeground;
        public SolidColorBrush BrowseTextForeground
        {
            get { return browseTextForeground; }
            set { browseTextForeground = value; RaisePropertyChanged("BrowseTextForeground"); }
        }

        private SolidColorBrush btnAboutBackground;
        public SolidColorBrush BtnAboutBackground
        {
            get { return btnAboutBackground; }
            set { btnAboutBackground = value; RaisePropertyChanged("BtnAboutBackground"); }
        }

        private SolidColorBrush btnBackBackground;
        public SolidColorBrush BtnBackBackground
        {
            get { return btnBackBackground; }
            set { btnBackBackground = value; RaisePropertyChanged("BtnBackBackground"); }
        }

        private SolidColorBrush btnRecBackground;
        public SolidColorBrush BtnRecBackground
        {
            get { return btnRecBackground; }
            set { btnRecBackground = value; RaisePropertyChanged("BtnRecBackground"); }
        }

        /// <summary>
        /// Null until set, like the other text properties here.
        /// </summary>
        private string conImagePath;
        public string ConImagePath
        {
            get { return conImagePath; }
            set { conImagePath = value; RaisePropertyChanged("ConImagePath"); }
        }

        private SolidColorBrush connForeground;
        public SolidColorBrush ConnForeground
        {
            get { return connForeground; }
            set { connForeground = value; RaisePropertyChanged("ConnForeground"); }
        }

        private string connectionStatus;
        public string ConnectionStatus
        {
            get { return connectionStatus; }
            set { connectionStatus = value; RaisePropertyChanged("ConnectionStatus"); }
        }

        /// <summary>
        /// Starts as WindowState.Normal, the enum's default value.
        /// </summary>
        private WindowState curWindowState;
        public WindowState CurWindowState
        {
            get { return curWindowState; }
            set { curWindowState = value; RaisePropertyChanged("CurWindowState"); }
        }

        /// <summary>
        /// Stored as given; nothing here checks that the path names an existing file.
        /// </summary>
        private string filePathName;
        public string FilePathName
        {
            get { return filePathName; }
            set { filePathName = value; RaisePropertyChanged("FilePathName"); }
        }

        /// <summary>
        /// Null until set, so code reading it must allow for there being no list yet.
        /// </summary>
        private string[] hexFiles;
        public string[] HexFiles
        {
            get { return hexFiles; }
            set { hexFiles = value; RaisePropertyChanged("HexFiles"); }
        }

        /// <summary>
        /// All bool flags here start false, so the about view is off and each control flagged here
        /// starts disabled until it is set.
        /// </summary>
        private bool isAboutView;
        public bool IsAboutView
        {
            get { return isAboutView; }
            set { isAboutView = value; RaisePropertyChanged("IsAboutView"); }
        }

        private bool isBackEnabled;
        public bool IsBackEnabled
        {
            get { return isBackEnabled; }
            set { isBackEnabled = value; RaisePropertyChanged("IsBackEnabled"); }
        }

        private bool isBtnBrowseEnabled;
        public bool IsBtnBrowseEnabled
        {
            get { return isBtnBrowseEnabled; }
            set { isBtnBrowseEnabled = value; RaisePropertyChanged("IsBtnBrowseEnabled"); }
        }

        private bool isBtnProgEnabled;
        public bool IsBtnProgEnabled
        {
            get { return isBtnProgEnabled; }
            set { isBtnProgEnabled = value; RaisePropertyChanged("IsBtnProgEnabled"); }
        }

        private bool isHelpEnabled;
        public bool IsHelpEnabled
        {
            get { return isHelpEnabled; }
            set { isHelpEnabled = value; RaisePropertyChanged("IsHelpEnabled"); }
        }

        private bool isHexFileEnabled;
        public bool IsHexFileEnabled
        {
            get { return isHexFileEnabled; }
            set { isHexFileEnabled = value; RaisePropertyChanged("IsHexFileEnabled"); }
        }

        /// <summary>
        /// Only this and IsVisibleStatusDefault start Visible; every other Visibility property here
        /// starts Collapsed.
        /// </summary>
        private Visibility isVisibleConBar = Visibility.Visible;
        public Visibility IsVisibleConBar
        {
            get { return isVisibleConBar; }
            set { isVisibleConBar = value; RaisePropertyChanged("IsVisibleConBar"); }
        }

        private Visibility isVisibleLoopCardMode = Visibility.Collapsed;
        public Visibility IsVisibleLoopCardMode
        {
            get { return isVisibleLoopCardMode; }
            set { isVisibleLoopCardMode = value; RaisePropertyChanged("IsVisibleLoopCardMode"); }
        }

        private Visibility isVisibleProgMode = Visibility.Collapsed;
        public Visibility IsVisibleProgMode
        {
            get { return isVisibleProgMode; }
            set { isVisibleProgMode = value; RaisePropertyChanged("IsVisibleProgMode"); }
        }

        private Visibility isVisibleProgress = Visibility.Collapsed;
        public Visibility IsVisibleProgress
        {
            get { return isVisibleProgress; }
            set { isVisibleProgress = value; RaisePropertyChanged("IsVisibleProgress"); }
        }

        private Visibility isVisibleRunMode = Visibility.Collapsed;
        public Visibility IsVisibleRunMode
        {
            get { return isVisibleRunMode; }
            set { isVisibleRunMode = value; RaisePropertyChanged("IsVisibleRunMode"); }
        }

        private Visibility isVisibleShowFiles = Visibility.Collapsed;
        public Visibility IsVisibleShowFiles
        {
            get { return isVisibleShowFiles; }
            set { isVisibleShowFiles = value; RaisePropertyChanged("IsVisibleShowFiles"); }
        }

        /// <summary>
        /// The three status visibilities are independent properties; setting one changes none of
        /// the others, so each must be set on its own.
        /// </summary>
        private Visibility isVisibleStatus = Visibility.Collapsed;
        public Visibility IsVisibleStatus
        {
            get { return isVisibleStatus; }
            set { isVisibleStatus = value; RaisePropertyChanged("IsVisibleStatus"); }
        }

        private Visibility isVisibleStatusDefault = Visibility.Visible;
        public Visibility IsVisibleStatusDefault
        {
            get { return isVisibleStatusDefault; }
            set { isVisibleStatusDefault = value; RaisePropertyChanged("IsVisibleStatusDefault"); }
        }

        private Visibility isVisibleStatusFail = Visibility.Collapsed;
        public Visibility IsVisibleStatusFail
        {
            get { return isVisibleStatusFail; }
            set { isVisibleStatusFail = value; RaisePropertyChanged("IsVisibleStatusFail"); }
        }

        private SolidColorBrush pathForeground;
        public SolidColorBrush PathForeground
        {
            get { return pathForeground; }
            set { pathForeground = value; RaisePropertyChanged("PathForeground"); }
        }

        private SolidColorBrush pbarForeground;
        public SolidColorBrush PbarForeground
        {
            get { return pbarForeground; }
            set { pbarForeground = value; RaisePropertyChanged("PbarForeground"); }
        }

        /// <summary>
        /// A color string with an initial value, in the same form as BrowseBackground.
        /// </summary>
        private string progBackground = "#39424242";
        public string ProgBackground
        {
            get { return progBackground; }
            set { progBackground = value; RaisePropertyChanged("ProgBackground"); }
        }

        /// <summary>
        /// Both progress values start at 0, and no bound is enforced between ProgressBarValue and
        /// ProgBarMax; each is stored as given.
        /// </summary>
        private int progBarMax;
        public int ProgBarMax
        {
            get { return progBarMax; }
            set { progBarMax = value; RaisePropertyChanged("ProgBarMax"); }
        }

        /// <summary>
        /// Label text stays null until set.
        /// </summary>
        private string progLBL;
        public string ProgLBL
        {
            get { return progLBL; }
            set { progLBL = value; RaisePropertyChanged("ProgLBL"); }
        }

        private SolidColorBrush progPathFill;
        public SolidColorBrush ProgPathFill
        {
            get { return progPathFill; }
            set { progPathFill = value; RaisePropertyChanged("ProgPathFill"); }
        }

        private SolidColorBrush progTextForeground;
        public SolidColorBrush ProgTextForeground
        {
            get { return progTextForeground; }
            set { progTextForeground = value; RaisePropertyChanged("ProgTextForeground"); }
        }

        private int progressBarValue;
        public int ProgressBarValue
        {
            get { return progressBarValue; }
            set { progressBarValue = value; RaisePropertyChanged("ProgressBarValue"); }
        }

        private string statusLbl;
        public string StatusLbl
        {
            get { return statusLbl; }
            set { statusLbl = value; RaisePropertyChanged("StatusLbl"); }
        }

        private SolidColorBrush statusTextForeground;
        public SolidColorBrush StatusTextForeground
        {
            get { return statusTextForeground; }
            set { statusTextForeground = value; RaisePropertyChanged("StatusTextForeground"); }
        }
    }
}
