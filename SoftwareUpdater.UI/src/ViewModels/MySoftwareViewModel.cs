/*
 * Holds the bindable state for a software list page: scan progress, page readiness, a status
 * summary, search controls, four software lists with a visibility flag each, error display and
 * theme colors. Some flags are linked: IsScanInProgress sets IsPageReady to its opposite, and
 * turning ShowErrorOccurred on clears the scan flag and then forces IsPageReady to false. The
 * lists are plain List<T> values, so bindings see a change only when a list is assigned, and their
 * setters notify on every assignment. The two color overrides set the text, background and
 * search-option colors plus four public preset strings that callers read directly.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SoftwareUpdater.Models;

namespace SoftwareUpdater.UI.ViewModels
{
    public class MySoftwareViewModel : ViewModelBase
    {
        
        #region Private Fields

        /// <summary>
        /// RegularTextColor is a UInt16, not a Color; its setter notifies only on a change, and
        /// neither color method assigns it.
        /// </summary>
        private UInt16 _regularTextColor;
        private Color _backgroundColor;
        private string _searchOptionsText;
        /// <summary>
        /// Stored as a hex string rather than a Color; the color methods write "#ffffff" or
        /// "#000000" into it.
        /// </summary>
        private string _searchOptionsTextColor;
        private bool _isScanInProgress;
        private string _scanningSoftwareText;
        private string _searchText;
        private bool _isPageReady;
        private string _statusAllImage;
        private string _statusAllColor;
        private string _statusAllText;
        private string _lastScanPerformedText;
        private bool _showAllSoftwareList;
        private bool _showAppStoreList;
        private bool _showBuiltInList;
        private bool _showThirdPartyList;
        /// <summary>
        /// Each list holds SoftwareViewModel items and has a matching Show flag; no code here keeps
        /// a list and its flag consistent or makes the four flags exclusive.
        /// </summary>
        private List<SoftwareViewModel> _allSoftwareList;
        private List<SoftwareViewModel>_appStoreList;
        private List<SoftwareViewModel> _builtInList;
        private List<SoftwareViewModel> _thirdPartyList;
        private bool _showErrorOccurred;
        private bool _showSearchOptions;
        private bool _showLastScanPerformedText;
        private bool _showSearchBar;
        private string _errorOccurredText;
        private string _scanText;
        /// <summary>
        /// Nothing here enables IsUpdateAllEnabled from the list contents; it changes only when
        /// assigned.
        /// </summary>
        private bool _isUpdateAllEnabled;
        private Color _textColor;

        /// <summary>
        /// These public fields are written by both color methods and raise no notification, so code
        /// reading them gets the values from the last color method call, or null before any call.
        /// </summary>
        public string _presetBkOkColor;
        public string _presetBkErrorColor;
        public string _presetFgErrorColor;
        public string _presetFgOkColor;

        #endregion Private Fields

        #region Public Properties

        public UInt16 RegularTextColor
        {
            get
            {
                return _regularTextColor;
            }
            set
            {
                if (_regularTextColor != value)
                {
                    _regularTextColor = value;
                    OnPropertyChanged("RegularTextColor");
                }
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                if (_backgroundColor != value)
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }

        public string SearchOptionsText
        {
            get
            {
                return _searchOptionsText;
            }
            set
            {
                if (_searchOptionsText != value)
                {
                    _searchOptionsText = value;
                    OnPropertyChanged("SearchOptionsText");
                }
            }
        }

        public string SearchOptionsTextColor
        {
            get
            {
                return _searchOptionsTextColor;
            }
            set
            {
                if (_searchOptionsTextColor != value)
                {
                    _searchOptionsTextColor = value;
                    OnPropertyChanged("SearchOptionsTextColor");
                }


            }
        }

        public bool IsScanInProgress
        {
            get
            {
                return _isScanInProgress;
            }
            set
            {
                // Unguarded: every assignment notifies, even with the same value, and always
                // resets IsPageReady to the opposite, so false makes the page ready.
                _isScanInProgress = value;

                OnPropertyChanged("IsScanInProgress");
                IsPageReady = !_isScanInProgress;
            }
        }

        public string ScanningSoftwareText
        {
            get
            {
                return _scanningSoftwareText;
            }
            set
            {
                if (_scanningSoftwareText != value)
                {
                    _scanningSoftwareText = value;
                    OnPropertyChanged("ScanningSoftwareText");
                }
            }
        }

        /// <summary>
        /// SearchText is only stored and announced; this class does no filtering of the lists.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }

        public bool IsPageReady
        {
            get
            {
                return _isPageReady;
            }
            set
            {
                // Also unguarded, so IsScanInProgress and ShowErrorOccurred can each re-announce
                // it with an unchanged value.
                _isPageReady = value;
                OnPropertyChanged("IsPageReady");               
            }
        }

        /// <summary>
        /// StatusAllImage, StatusAllColor and StatusAllText are set independently; nothing here
        /// derives one from another.
        /// </summary>
        public string StatusAllImage
        {
            get
            {
                return _statusAllImage;
            }

            set
            {
                if (_statusAllImage != value)
                {
                    _statusAllImage = value;
                    OnPropertyChanged("StatusAllImage");
                }
            }
        }

        /// <summary>
        /// StatusAllColor is a string, like the preset fields, so a preset such as _presetBkOkColor
        /// can be assigned to it without conversion.
        /// </summary>
        public string StatusAllColor
        {
            get
            {
                return _statusAllColor;
            }

            set
            {
                if (_statusAllColor != value)
                {
                    _statusAllColor = value;
                    OnPropertyChanged("StatusAllColor");
                }
            }
        }

        public string StatusAllText
        {
            get
            {
                return _statusAllText;
            }

            set
            {
                if (_statusAllText != value)
                {
                    _statusAllText = value;
                    OnPropertyChanged("StatusAllText");
                }
            }
        }

        public string LastScanPerformedText
        {
            get
            {
                return _lastScanPerformedText;
            }

            set
            {
                if (_lastScanPerformedText != value)
                {
                    _lastScanPerformedText = value;
                    OnPropertyChanged("LastScanPerformedText");
                }
            }
        }

        public bool ShowAllSoftwareList
        {
            get
            {
                return _showAllSoftwareList;
            }

            set
            {
                // There is no equality check, so setting the flag to its current value still
                // raises a notification.
                _showAllSoftwareList = value;               
                OnPropertyChanged("ShowAllSoftwareList");                
            }
        }

        public bool ShowAppStoreList
        {
            get
            {
                return _showAppStoreList;
            }

            set
            {
                _showAppStoreList = value;                
                OnPropertyChanged("ShowAppStoreList");
               
            }
        }

        public bool ShowBuiltInList
        {
            get
            {
                return _showBuiltInList;
            }

            set
            {
                _showBuiltInList = value;                
                OnPropertyChanged("ShowBuiltInList");
               
            }
        }

        public bool ShowThirdPartyList
        {
            get
            {
                return _showThirdPartyList;
            }

            set
            {
                _showThirdPartyList = value;               
                OnPropertyChanged("ShowThirdPartyList");
            }
        }

        public List<SoftwareViewModel> AllSoftwareList
        {
            get
            {
                return _allSoftwareList;
            }

            set
            {
                // Changes made to the existing List<T> are not announced. Reassign the property to
                // make bindings reread it; with no guard, even the same instance works.
                _allSoftwareList = value;               
                OnPropertyChanged("AllSoftwareList");                
            }
        }

        public List<SoftwareViewModel> AppStoreList
        {
            get
            {
                return _appStoreList;
            }

            set
            {
                _appStoreList = value;                
                OnPropertyChanged("AppStoreList");
            }
        }

        public List<SoftwareViewModel> BuiltInList
        {
            get
            {
                return _builtInList;
            }

            set
            {
                _builtInList = value;
                OnPropertyChanged("BuiltInList");                
            }
        }

        public List<SoftwareViewModel> ThirdPartyList
        {
            get
            {
                return _thirdPartyList;
            }

            set
            {
                _thirdPartyList = value;               
                OnPropertyChanged("ThirdPartyList");                
            }
        }

        public bool ShowErrorOccurred
        {
            get
            {
                return _showErrorOccurred;
            }

            set
            {
                _showErrorOccurred = value;
                OnPropertyChanged("ShowErrorOccurred");

                // Order matters here. IsScanInProgress = false first sets IsPageReady to true, and
                // the next line sets it back to false, so the page ends not ready after two
                // IsPageReady notifications. Setting the flag to false changes neither property.
                if (_showErrorOccurred)
                {
                    IsScanInProgress = false;
                    IsPageReady = false;
                }
                
            }
        }

        public bool ShowSearchOptions
        {
            get
            {
                return _showSearchOptions;
            }

            set
            {
                _showSearchOptions = value;
                OnPropertyChanged("ShowSearchOptions");
            }
        }

        public bool ShowLastScanPerformedText
        {
            get
            {
                return _showLastScanPerformedText;
            }

            set
            {
                _showLastScanPerformedText = value;               
                OnPropertyChanged("ShowLastScanPerformedText");
            }
        }

        /// <summary>
        /// ShowSearchOptions, ShowLastScanPerformedText and ShowSearchBar are independent flags
        /// with unguarded setters; none of them reacts to scan or error state.
        /// </summary>
        public bool ShowSearchBar
        {
            get
            {
                return _showSearchBar;
            }

            set
            {
                _showSearchBar = value;
                OnPropertyChanged("ShowSearchBar");
            }
        }

        public string ErrorOccurredText
        {
            get
            {
                return _errorOccurredText;
            }

            set
            {
                if (_errorOccurredText != value)
                {
                    _errorOccurredText = value;
                    OnPropertyChanged("ErrorOccurredText");
                }
            }
        }

        public string ScanText
        {
            get
            {
                return _scanText;
            }

            set
            {
                // ScanText and ScanningSoftwareText are separate strings; setting IsScanInProgress
                // does not switch between them.
                if (_scanText != value)
                {
                    _scanText = value;                    
                    OnPropertyChanged("ScanText");
                }
            }
        }

        public bool IsUpdateAllEnabled
        {
            get
            {
                return _isUpdateAllEnabled;
            }
            set
            {
                _isUpdateAllEnabled = value;                
                OnPropertyChanged("IsUpdateAllEnabled");
            }
        }

        /// <summary>
        /// This auto-property raises no notification, unlike TextColorCustom. Both color methods
        /// set it to Color.LimeGreen, so it does not vary between schemes.
        /// </summary>
        public Color IndicatorColor { get; set; }

        public Color TextColorCustom
        {
            get
            {
                return _textColor;
            }

            set
            {
                // Color is compared by value, so repeating the same color method raises no further
                // TextColorCustom notification.
                if (_textColor != value)
                {
                    _textColor = value;                   
                    OnPropertyChanged("TextColorCustom");
                } 
            }
        }

        #endregion Public Properties

        #region Constructors

        public MySoftwareViewModel()
        {
            // Both values equal the field defaults, but the unguarded setters still raise their
            // notifications here.
            ShowAllSoftwareList = false;
            IsPageReady = false;
        }
        #endregion Constructors

        #region Public Methods

        public override void SetProColors()
        {
            IndicatorColor = Color.LimeGreen;
            TextColorCustom = Color.FromHex("#ffffff");
            BackgroundColor = Color.FromHex("#263238");
            SearchOptionsTextColor = "#ffffff";
            // The four preset strings get the same values in both color methods; only
            // TextColorCustom, BackgroundColor and SearchOptionsTextColor differ.
            _presetBkOkColor = "#43ba49";
            _presetBkErrorColor = "#f20202";
            _presetFgOkColor = "#ffffff";
            _presetFgErrorColor = "#ffffff";
        }

        public override void SetFreeColors()
        {
            IndicatorColor = Color.LimeGreen;
            TextColorCustom = Color.FromHex("000000");
            // The background and search-option colors here differ from SetProColors, while
            // IndicatorColor and the presets stay the same.
            BackgroundColor = Color.FromHex("#eceff1");
            SearchOptionsTextColor = "#000000";
            _presetBkOkColor = "#43ba49";
            _presetBkErrorColor = "#f20202";
            _presetFgOkColor = "#ffffff";
            _presetFgErrorColor = "#ffffff";
        }
        #endregion Public Methods
    }
}
