/*
 * Holds the bindable state of the main window frame and raises a change notice for each property
 * only when its stored value actually changes. That state covers the header, body and left-menu
 * colours, each menu item's text colour, icon, back and bar colours, the register and user
 * buttons, and the scan counts. A theme is applied by SetProColors or SetFreeColors. Each fills
 * private preset colours, sets a few colours directly, then calls InitColors and SelectMySoftware
 * to copy the presets into bound properties. After that, SelectMySoftware, SelectUpdates and
 * SelectHistory move the selected look between the three menu items using the same shared presets
 * plus fixed per-theme text colours and icon file names.
 */
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    /// <summary>
    /// View model for the window frame: header, left menu (My software, Updates, History), register
    /// button and counts, plus the colours for each theme.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the bound properties below. Within this class each is written only by
        /// its own property's setter, so every change passes that setter's equality check and
        /// raises a notice. Strings start as null, numbers at 0 and flags at false until something
        /// assigns them.
        /// </summary>
        private Color _headerBackgroundColor;
        private string _updatesText;
        private string _softwareUpdaterTitle;
        private string _buttonUserText;
        private string _buttonRegisterText;
        private string _userImage;
        private string _feedbackText;
        private Color _updatesColor;
        /// <summary>
        /// The two register-button fields put "register" before "button", the reverse of their
        /// properties ButtonRegisterFgColor and ButtonRegisterBkColor.
        /// </summary>
        private Color _registerButtonFgColor;
        private Color _registerButtonBkColor;
        private Color _softwareMenuBackColor;
        private Color _updatesMenuBackColor;
        private Color _historyMenuBackColor;
        private Color _mySoftwareBarColor;
        private Color _updatesBarColor;
        private Color _historyBarColor;
        private string _updatesIcon;
        private string _mySoftwareText;
        private Color _bodyColor;
        private Color _mySoftwareColor;
        private string _mySoftwareIcon;
        private string _historyText;
        private string _historyIcon;
        private Color _historyColor;
        private bool _isHistoryEnabled;
        private bool _isButtonUserVisible;
        private int _updatesCount;
        private int _softwareCount;
        private bool _showScanResultCount;
        private int _leftMenuSize;
        private Color _dalrotiaTextColor;
        private Color _swuTextColor;
        private Color _leftMenuBackgroundColor;

        /// <summary>
        /// Every setter in this class follows one pattern: compare with the stored value, store,
        /// then call OnPropertyChanged with the property name as a string literal. Assigning the
        /// value already held raises nothing. Renaming a property needs its literal renamed too, or
        /// listeners bound to the new name never hear of changes.
        /// </summary>
        public Color HeaderBackgroundColor
        {
            get { return _headerBackgroundColor; }
            set
            {
                // Color is a struct compared by value. Two colours built separately, such as
                // Color.FromHex("#212121") called twice, are equal, so the second assignment
                // raises no notice.
                if (_headerBackgroundColor != value)
                {
                    _headerBackgroundColor = value;
                    OnPropertyChanged("HeaderBackgroundColor");
                }
            }
        }
        /// <summary>
        /// String inequality compares characters, so a different string instance with the same text
        /// raises no notice. Going from null to an empty string does count as a change.
        /// </summary>
        public string UpdatesText
        {
            get { return _updatesText; }
            set
            {
                if (_updatesText != value)
                {
                    _updatesText = value;
                    OnPropertyChanged("UpdatesText");
                }
            }
        }
        public string SoftwareUpdaterTitle
        {
            get { return _softwareUpdaterTitle; }
            set
            {
                if (_softwareUpdaterTitle != value)
                {
                    _softwareUpdaterTitle = value;
                    OnPropertyChanged("SoftwareUpdaterTitle");
                }
            }
        }
        /// <summary>
        /// Stored and read back unchanged, unlike ButtonRegisterText, whose getter pads the text.
        /// </summary>
        public string ButtonUserText
        {
            get { return _buttonUserText; }
            set
            {
                if (_buttonUserText != value)
                {
                    _buttonUserText = value;
                    OnPropertyChanged("ButtonUserText");
                }
            }
        }
        /// <summary>
        /// The getter puts two spaces before the text, which pads it inside the button. As a result
        /// the value read back never equals the value stored, and a null stored text reads back as
        /// just the two spaces.
        /// </summary>
        public string ButtonRegisterText
        {
            get { return "  " + _buttonRegisterText; }
            set
            {
                // The check compares against the stored, unpadded text. Writing back the padded
                // value read from the getter therefore counts as a change and grows the padding.
                // For example, store "Go", read "  Go", write that back, and the getter then
                // returns "    Go".
                if (_buttonRegisterText != value)
                {
                    _buttonRegisterText = value;
                    OnPropertyChanged("ButtonRegisterText");
                }
            }
        }
        /// <summary>
        /// No method in this class assigns this or the other display strings; their values come
        /// from outside.
        /// </summary>
        public string UserImage
        {
            get { return _userImage; }
            set
            {
                if (_userImage != value)
                {
                    _userImage = value;
                    OnPropertyChanged("UserImage");
                }
            }
        }
        public string FeedbackText
        {
            get { return _feedbackText; }
            set
            {
                if (_feedbackText != value)
                {
                    _feedbackText = value;
                    OnPropertyChanged("FeedbackText");
                }
            }
        }
        /// <summary>
        /// InitColors writes this first and the Select* methods write it again, so the last call
        /// wins. After either theme setter it holds the value from SelectMySoftware's branch.
        /// </summary>
        public Color UpdatesColor
        {
            get { return _updatesColor; }
            set
            {
                if (_updatesColor != value)
                {
                    _updatesColor = value;
                    OnPropertyChanged("UpdatesColor");
                }
            }
        }
        /// <summary>
        /// The property name is spelled "Regiaster" here and in its change notice; any binding has
        /// to use this same spelling.
        /// </summary>
        public Color ButtonRegisterFgColor
        {
            // Only the two theme setters assign the register-button colours; the Select* methods
            // leave them alone. They therefore stay the same whichever menu item is selected.
            get { return _registerButtonFgColor; }
            set
            {
                if (_registerButtonFgColor != value)
                {
                    _registerButtonFgColor = value;
                    OnPropertyChanged("ButtonRegisterFgColor");
                }
            }
        }
        public Color ButtonRegisterBkColor
        {
            get { return _registerButtonBkColor; }
            set
            {
                if (_registerButtonBkColor != value)
                {
                    _registerButtonBkColor = value;
                    OnPropertyChanged("ButtonRegisterBkColor");
                }
            }
        }
        /// <summary>
        /// InitColors and SelectMySoftware both set this to the selected back preset during a theme
        /// switch. The second write matches the first, so it raises no extra notice.
        /// </summary>
        public Color SoftwareMenuBackColor
        {
            get { return _softwareMenuBackColor; }
            set
            {
                if (_softwareMenuBackColor != value)
                {
                    _softwareMenuBackColor = value;
                    OnPropertyChanged("SoftwareMenuBackColor");
                }
            }
        }
        public Color UpdatesMenuBackColor
        {
            get { return _updatesMenuBackColor; }
            set
            {
                if (_updatesMenuBackColor != value)
                {
                    _updatesMenuBackColor = value;
                    OnPropertyChanged("UpdatesMenuBackColor");
                }
            }
        }
        public Color HistoryMenuBackColor
        {
            get { return _historyMenuBackColor; }
            set
            {
                if (_historyMenuBackColor != value)
                {
                    _historyMenuBackColor = value;
                    OnPropertyChanged("HistoryMenuBackColor");
                }
            }
        }
        /// <summary>
        /// No bar colour is set by InitColors; only the Select* methods assign them. Because both
        /// theme setters end with SelectMySoftware, the bars are filled once any theme is applied.
        /// </summary>
        public Color MySoftwareBarColor
        {
            get { return _mySoftwareBarColor; }
            set
            {
                if (_mySoftwareBarColor != value)
                {
                    _mySoftwareBarColor = value;
                    OnPropertyChanged("MySoftwareBarColor");
                }
            }
        }
        public Color UpdatesBarColor
        {
            get { return _updatesBarColor; }
            set
            {
                if (_updatesBarColor != value)
                {
                    _updatesBarColor = value;
                    OnPropertyChanged("UpdatesBarColor");
                }
            }
        }
        public Color HistoryBarColor
        {
            get { return _historyBarColor; }
            set
            {
                if (_historyBarColor != value)
                {
                    _historyBarColor = value;
                    OnPropertyChanged("HistoryBarColor");
                }
            }
        }
        /// <summary>
        /// Holds an image file name chosen from fixed names in the Select* methods by theme flag
        /// and selected item. For example, SelectUpdates(true) sets
        /// "updates_icon_pro_selected.png".
        /// </summary>
        public string UpdatesIcon
        {
            get { return _updatesIcon; }
            set
            {
                if (_updatesIcon != value)
                {
                    _updatesIcon = value;
                    OnPropertyChanged("UpdatesIcon");
                }
            }
        }
        /// <summary>
        /// The menu label texts are never switched by the Select* methods; only their colours and
        /// icons change with the selection.
        /// </summary>
        public string MySoftwareText
        {
            get { return _mySoftwareText; }
            set
            {
                if (_mySoftwareText != value)
                {
                    _mySoftwareText = value;
                    OnPropertyChanged("MySoftwareText");
                }
            }
        }
        /// <summary>
        /// Comes only from the body preset via InitColors, so it changes only when a theme is
        /// applied.
        /// </summary>
        public Color BodyColor
        {
            get { return _bodyColor; }
            set
            {
                if (_bodyColor != value)
                {
                    _bodyColor = value;
                    OnPropertyChanged("BodyColor");
                }
            }
        }
        public Color MySoftwareColor
        {
            get { return _mySoftwareColor; }
            set
            {
                if (_mySoftwareColor != value)
                {
                    _mySoftwareColor = value;
                    OnPropertyChanged("MySoftwareColor");
                }
            }
        }
        public string MySoftwareIcon
        {
            get { return _mySoftwareIcon; }
            set
            {
                if (_mySoftwareIcon != value)
                {
                    _mySoftwareIcon = value;
                    OnPropertyChanged("MySoftwareIcon");
                }
            }
        }
        public string HistoryText
        {
            get { return _historyText; }
            set
            {
                if (_historyText != value)
                {
                    _historyText = value;
                    OnPropertyChanged("HistoryText");
                }
            }
        }
        public string HistoryIcon
        {
            get { return _historyIcon; }
            set
            {
                if (_historyIcon != value)
                {
                    _historyIcon = value;
                    OnPropertyChanged("HistoryIcon");
                }
            }
        }
        public Color HistoryColor
        {
            get { return _historyColor; }
            set
            {
                if (_historyColor != value)
                {
                    _historyColor = value;
                    OnPropertyChanged("HistoryColor");
                }   
            }
        }
        /// <summary>
        /// No method in this class reads or writes this flag, and SelectHistory runs the same way
        /// whatever its value.
        /// </summary>
        public bool IsHistoryEnabled
        {
            get { return _isHistoryEnabled; }
            set
            {
                if (_isHistoryEnabled != value)
                {
                    _isHistoryEnabled = value;
                    OnPropertyChanged("IsHistoryEnabled");
                }
            }
        }
        public bool IsButtonUserVisible
        {
            get { return _isButtonUserVisible; }
            set
            {
                if (_isButtonUserVisible != value)
                {
                    _isButtonUserVisible = value;
                    OnPropertyChanged("IsButtonUserVisible");
                }     
            }
        }
        /// <summary>
        /// Neither count has a range check; zero or negative values are stored and announced as
        /// given. Setting a count does not change ShowScanResultCount, which is a separate flag.
        /// </summary>
        public int UpdatesCount
        {
            get { return _updatesCount; }
            set
            {
                if (_updatesCount != value)
                {
                    _updatesCount = value;
                    OnPropertyChanged("UpdatesCount");
                }
            }
        }
        public int SoftwareCount
        {
            get { return _softwareCount; }
            set
            {
                if (_softwareCount != value)
                { 
                    _softwareCount = value;
                    OnPropertyChanged("SoftwareCount");
                }
            }
        }
        public bool ShowScanResultCount
        {
            get { return _showScanResultCount; }
            set
            {
                if (_showScanResultCount != value)
                {
                    _showScanResultCount = value;
                    OnPropertyChanged("ShowScanResultCount");
                }
            }
        }

        /// <summary>
        /// No bounds are enforced on the size, so any int, including zero or a negative value, is
        /// stored as given.
        /// </summary>
        public int LeftMenuSize
        {
            get { return _leftMenuSize; }
            set
            {
                if(_leftMenuSize !=  value)
                {
                    _leftMenuSize = value;
                    OnPropertyChanged("LeftMenuSize");
                }
            }
        }

        /// <summary>
        /// The theme setters assign this and SWUTextColor directly rather than through a preset.
        /// InitColors and the Select* methods never change them.
        /// </summary>
        public Color DalrotiaTextColor
        {
            get { return _dalrotiaTextColor; }
            set
            {
                if (_dalrotiaTextColor != value)
                {
                    _dalrotiaTextColor = value;
                    OnPropertyChanged("DalrotiaTextColor");
                }
            }
        }
        public Color SWUTextColor
        {
            get { return _swuTextColor; }
            set
            {
                if (_swuTextColor != value)
                {
                    _swuTextColor = value;
                    OnPropertyChanged("SWUTextColor");
                }
            }
        }

        /// <summary>
        /// Set only from the left-menu preset in InitColors, and distinct from the three per-item
        /// back colours that the Select* methods switch.
        /// </summary>
        public Color LeftMenuBackgroundColor
        {
            get { return _leftMenuBackgroundColor; }
            set
            {
                if(_leftMenuBackgroundColor != value)
                {
                    _leftMenuBackgroundColor = value;
                    OnPropertyChanged("LeftMenuBackgroundColor");
                }
            }
        }

        /// <summary>
        /// Order matters: the preset fields have to be filled before InitColors and
        /// SelectMySoftware copy them into the bound properties. Switching themes always resets the
        /// selected menu item to My software.
        /// </summary>
        public override void SetProColors()
        {
            // The preset fields are plain fields with no notice. These assignments change nothing
            // on screen until InitColors and SelectMySoftware copy them into bound properties.
            _presetHeaderColor = Color.FromHex("#212121");
            _presetLeftMenuColor = Color.FromHex("#263238");
            _presetBodyColor = Color.FromHex("#263238");
            // In this theme the selected and unselected text presets hold the same value, so
            // InitColors gives all three items one text colour until SelectMySoftware replaces it.
            _presetMenuTextColor = Color.FromHex("#B3BDC1");
            _presetMenuBackColor = Color.FromHex("#263238");
            _presetMenuBarColor = Color.FromHex("#444f54");
            _presetSelectedMenuBarColor = Color.FromHex("#02a2f2");
            _presetSelectedMenuTextColor = Color.FromHex("#B3BDC1");
            _presetSelectedMenuBackColor = Color.FromHex("#3b4c54");
            // These go through their properties and raise notices at once, before any preset is
            // copied out.
            DalrotiaTextColor = Color.White;
            SWUTextColor = Color.FromHex("#B3BDC1");
            // In the dark theme the register button uses blue text on the dark header colour. The
            // light theme swaps this to white text on blue.
            ButtonRegisterFgColor = Color.FromHex("#057bbc");
            ButtonRegisterBkColor = Color.FromHex("#212121");
            // InitColors must run before SelectMySoftware. In the reverse order, InitColors would
            // overwrite the item text colours with the presets, leaving My software's text at the
            // preset instead of Color.White.
            InitColors();
            // The constant true matches the pro presets just set. SelectMySoftware reads the flag
            // only to pick text colours and icon names.
            SelectMySoftware(true);
        }
        public override void SetFreeColors()
        {
            // Same sequence as SetProColors, with the light presets. Here the selected and
            // unselected text presets differ, but SelectMySoftware(false) replaces the item text
            // colours they produce.
            _presetHeaderColor = Color.FromHex("#fafafa");
            _presetLeftMenuColor = Color.White;
            _presetBodyColor = Color.FromHex("#eceff1");
            _presetMenuTextColor = Color.FromHex("#424242");
            _presetMenuBackColor = Color.FromHex("#fafafa");
            _presetMenuBarColor = Color.White;
            // The selected bar preset has the same value in both themes, so a theme switch changes
            // only the unselected bar colour.
            _presetSelectedMenuBarColor = Color.FromHex("#02a2f2");
            _presetSelectedMenuTextColor = Color.FromHex("#B3BDC1");
            // This hex value has no leading '#'. Color.FromHex accepts it with or without one.
            _presetSelectedMenuBackColor = Color.FromHex("e0e0e0");
            DalrotiaTextColor = Color.FromHex("#1d1d1b");
            SWUTextColor = Color.FromHex("#595c68");
            ButtonRegisterFgColor = Color.White;
            ButtonRegisterBkColor = Color.FromHex("#02a2f2");
            InitColors();
            SelectMySoftware(false);
        }

        /// <summary>
        /// Copies the theme presets into the bound colour properties, with My software shown as
        /// selected. It does not touch the bar colours or icons; those are set by the Select*
        /// methods.
        /// </summary>
        public void InitColors()
        {
            // SelectMySoftware, which runs right after this in both theme setters, replaces these
            // three text colours with fixed values. The selected-text preset therefore only lasts
            // until then.
            MySoftwareColor = _presetSelectedMenuTextColor;
            UpdatesColor = _presetMenuTextColor;
            HistoryColor = _presetMenuTextColor;
            // These three back colours receive the same values again from SelectMySoftware right
            // after, so only this first write raises notices.
            SoftwareMenuBackColor = _presetSelectedMenuBackColor;
            UpdatesMenuBackColor = _presetMenuBackColor;
            HistoryMenuBackColor = _presetMenuBackColor;
            // Header, body and left-menu background are set only here; no Select* method touches
            // them.
            HeaderBackgroundColor = _presetHeaderColor;
            BodyColor = _presetBodyColor;
            LeftMenuBackgroundColor = _presetLeftMenuColor;
        }

        /// <summary>
        /// Marks My software as the selected menu item: the selected back colour and bar go on it,
        /// and the other two items get the plain presets.
        /// </summary>
        public void SelectMySoftware(bool isProVersion)
        {
            // Exactly one item gets the selected back and bar presets, and the other two get the
            // unselected ones. Each of the twelve assignments in this method notifies only when
            // its value differs from the one already held.
            SoftwareMenuBackColor = _presetSelectedMenuBackColor;
            UpdatesMenuBackColor = _presetMenuBackColor;
            HistoryMenuBackColor = _presetMenuBackColor;
            MySoftwareBarColor = _presetSelectedMenuBarColor;
            UpdatesBarColor = _presetMenuBarColor;
            HistoryBarColor = _presetMenuBarColor;
            // The menu text colours and icon file names are fixed per theme here and do not come
            // from the presets. isProVersion should match the theme last applied, or the icons
            // will not fit the colours. SelectUpdates and SelectHistory follow the same pattern.
            if (isProVersion)
            {
                MySoftwareColor = Color.White;
                UpdatesColor = Color.FromHex("#bfc2c3");
                HistoryColor = Color.FromHex("#bfc2c3");
                MySoftwareIcon = "software_icon_pro_selected.png";
                UpdatesIcon = "updates_icon_pro.png";
                HistoryIcon = "history_icon_pro.png";
            }
            else
            {
                MySoftwareColor = Color.Black;
                UpdatesColor = Color.FromHex("#424242");
                HistoryColor = Color.FromHex("#424242");
                MySoftwareIcon = "software_icon_free_selected.png";
                UpdatesIcon = "updates_icon_free.png";
                HistoryIcon = "history_icon_free.png";
            }
        }

        /// <summary>
        /// Same as SelectMySoftware, but with Updates as the selected item.
        /// </summary>
        public void SelectUpdates(bool isProVersion)
        {
            SoftwareMenuBackColor = _presetMenuBackColor;
            UpdatesMenuBackColor = _presetSelectedMenuBackColor;
            HistoryMenuBackColor = _presetMenuBackColor;
            MySoftwareBarColor = _presetMenuBarColor;
            UpdatesBarColor = _presetSelectedMenuBarColor;
            HistoryBarColor = _presetMenuBarColor;
            // The two branches differ only in the fixed text colours and in the "_pro" or "_free"
            // part of each icon name. In both, only the selected item's icon name ends in
            // "_selected".
            if (isProVersion)
            {
                MySoftwareColor = Color.FromHex("#bfc2c3");
                UpdatesColor = Color.White;
                HistoryColor = Color.FromHex("#bfc2c3");
                MySoftwareIcon = "software_icon_pro.png";
                UpdatesIcon = "updates_icon_pro_selected.png";
                HistoryIcon = "history_icon_pro.png";
            }
            else
            {
                MySoftwareColor = Color.FromHex("#424242");
                UpdatesColor = Color.Black;
                HistoryColor = Color.FromHex("#424242");
                MySoftwareIcon = "software_icon_free.png";
                UpdatesIcon = "updates_icon_free_selected.png";
                HistoryIcon = "history_icon_free.png";
            }
        }

        /// <summary>
        /// Same as SelectMySoftware, but with History as the selected item.
        /// </summary>
        public void SelectHistory(bool isProVersion)
        {
            // Worked case: after SelectUpdates(true), calling SelectHistory(true) leaves every My
            // software value unchanged. It raises eight notices: the Updates and History back
            // colour, bar, text colour and icon.
            SoftwareMenuBackColor = _presetMenuBackColor;
            UpdatesMenuBackColor = _presetMenuBackColor;
            HistoryMenuBackColor = _presetSelectedMenuBackColor;
            MySoftwareBarColor = _presetMenuBarColor;
            UpdatesBarColor = _presetMenuBarColor;
            HistoryBarColor = _presetSelectedMenuBarColor;
            if (isProVersion)
            {
                MySoftwareColor = Color.FromHex("#bfc2c3");
                UpdatesColor = Color.FromHex("#bfc2c3");
                HistoryColor = Color.White;
                MySoftwareIcon = "software_icon_pro.png";
                UpdatesIcon = "updates_icon_pro.png";
                HistoryIcon = "history_icon_pro_selected.png";
            }
            else
            {
                MySoftwareColor = Color.FromHex("#424242");
                UpdatesColor = Color.FromHex("#424242");
                HistoryColor = Color.Black;
                MySoftwareIcon = "software_icon_free.png";
                UpdatesIcon = "updates_icon_free.png";
                HistoryIcon = "history_icon_free_selected.png";
            }
        }

        /// <summary>
        /// Filled by SetProColors or SetFreeColors. Until one of them runs these fields hold
        /// default(Color), so the Select* methods should not be called before a theme is set.
        /// </summary>
        private Color _presetHeaderColor;
        /// <summary>
        /// These presets are shared state read by InitColors and all three Select* methods.
        /// Changing one alone updates nothing bound until one of those methods copies it out.
        /// </summary>
        private Color _presetLeftMenuColor;
        private Color _presetBodyColor;
        private Color _presetMenuTextColor;
        private Color _presetMenuBackColor;
        private Color _presetMenuBarColor;
        private Color _presetSelectedMenuTextColor;
        private Color _presetSelectedMenuBackColor;
        private Color _presetSelectedMenuBarColor;
    }
}
