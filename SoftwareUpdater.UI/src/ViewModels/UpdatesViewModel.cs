/*
 * Holds the page-level state of the updates screen: scan progress, error display, status texts,
 * the list of outdated software and the page colors. Several setters drive others.
 * IsScanInProgress sets IsPageReady to its inverse. Turning ShowErrorOccurred on forces the page
 * ready, ends the scan state and hides the list. The free and pro color overrides set the text and
 * background colors, plus public preset color strings that outside code can read.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Resources;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using SoftwareUpdater.BLL;
using SoftwareUpdater.Models;

namespace SoftwareUpdater.UI.ViewModels
{
    public class UpdatesViewModel : ViewModelBase
    {
        private string _updateAllText;
        /// <summary>
        /// Nullable and never set here, so it stays null until other code assigns it; it raises no
        /// change notification.
        /// </summary>
        public DateTime? LastScanPerformed { get; set; }
        private List<OutdatedSoftwareViewModel> _outdatedSoftwareList;
        private string _statusAllImage;
        private string _statusAllColor;
        private string _statusAllText;
        private string _lastScanPerformedText;
        private string _scanText;
        private string _scanningSoftwareText;
        private bool _isScanInProgress;
        private bool _isPageReady;
        private bool _showUpdatesList;
        private bool _showErrorOccurred;
        private string _errorOccurredText;
        private Color _backgroundColor;
        private Color _textColor;
        private bool _isUpdateAllEnabled;

        public string UpdateAllText {
            get { return _updateAllText; }
            set { if (_updateAllText != value)
              {
                    _updateAllText = value;
                    OnPropertyChanged("UpdateAllText");
              }

            }
        }
        /// <summary>
        /// Notifies on every assignment, even the same list. List&lt;T&gt; raises no collection
        /// events, so adding items to the current list does not refresh a binding; assign a list to
        /// trigger a refresh.
        /// </summary>
        public List<OutdatedSoftwareViewModel> OutdatedSoftwareList
        {
            get { return _outdatedSoftwareList; }
            set { _outdatedSoftwareList = value;
                OnPropertyChanged("OutdatedSoftwareList");
            }
        }
        public string StatusAllImage
        {
            get { return _statusAllImage; }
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
        /// Unlike the Color properties, this holds a color as a string.
        /// </summary>
        public string StatusAllColor
        {
            get { return _statusAllColor; }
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
            get { return _statusAllText; }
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
            get { return _lastScanPerformedText; }
            set
            {
                if (_lastScanPerformedText != value)
                {
                    _lastScanPerformedText = value;
                    OnPropertyChanged("LastScanPerformedText");
                }
            }
        }
        public string ScanText
        {
            get { return _scanText; }
            set
            {
                if (_scanText != value)
                {
                    _scanText = value;
                    OnPropertyChanged("ScanText");
                }
            }
        }
        public string ScanningSoftwareText
        {
            get { return _scanningSoftwareText; }
            set
            {
                if (_scanningSoftwareText != value)
                {
                    _scanningSoftwareText = value;
                    OnPropertyChanged("ScanningSoftwareText");
                }
            }
        }
        public bool IsScanInProgress
        {
            get { return _isScanInProgress; }
            set
            {
                _isScanInProgress = value;
                OnPropertyChanged("IsScanInProgress");
                // Keeps IsPageReady as the inverse of the scan flag, e.g. starting a scan (true)
                // sets IsPageReady to false, and both notify.
                IsPageReady = !_isScanInProgress;
            }
        }

        public bool IsPageReady
        {
            get { return _isPageReady; }
            set
            {
                _isPageReady = value;
                OnPropertyChanged("IsPageReady");
            }
        }
        public bool ShowUpdatesList
        {
            get { return _showUpdatesList; }
            set
            {
                _showUpdatesList = value;
                OnPropertyChanged("ShowUpdatesList");
            }
        }
        /// <summary>
        /// Only true triggers the cascade below; setting false leaves page readiness, scan state
        /// and list visibility as they were.
        /// </summary>
        public bool ShowErrorOccurred
        {
            get { return _showErrorOccurred; }
            set
            {
                _showErrorOccurred = value;
                OnPropertyChanged("ShowErrorOccurred");
                if (_showErrorOccurred)
                {
                    IsPageReady = true;
                    // Setting the scan flag false also sets IsPageReady to true through its
                    // setter, so IsPageReady is assigned and notified twice.
                    IsScanInProgress = false;
                    ShowUpdatesList = false;
                }
            }
        }
        public string ErrorOccurredText
        {
            get { return _errorOccurredText; }
            set
            {
                if (_errorOccurredText != value)
                {
                    _errorOccurredText = value;
                    OnPropertyChanged("ErrorOccurredText");
                }
            }
        }
        public Color BackgroundColor { 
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
        public bool IsUpdateAllEnabled
        {
            get { return _isUpdateAllEnabled; }
            set
            {
                if (value != _isUpdateAllEnabled)
                {
                    _isUpdateAllEnabled = value;
                    OnPropertyChanged("IsUpdateAllEnabled");
                }
            }
        }

        /// <summary>
        /// Set to Color.Lime by both color overrides and never notified, so a binding only sees it
        /// if it is set before the view reads it.
        /// </summary>
        public Color IndicatorColor { get; set; }

        public UpdatesViewModel()
        {
            // Starts with an empty list, so bindings never see a null list before the first scan
            // result.
            OutdatedSoftwareList = new List<OutdatedSoftwareViewModel>();
        }
        public override void SetProColors()
        {
            // TextColor and BackgroundColor are the only values that differ from SetFreeColors;
            // the four preset strings and IndicatorColor are the same in both.
            TextColor = Color.White;
            BackgroundColor = Color.FromHex("#263238");
            // Preset fields are plain public strings with no notification; code reading them gets
            // whatever the latest color override set.
            _presetBkOkColor = "#43ba49";
            _presetBkErrorColor = "#f20202";
            _presetFgOkColor = "#ffffff";
            _presetFgErrorColor = "#ffffff";
            IndicatorColor = Color.Lime;
        }
        public override void SetFreeColors()
        {
            // Black text here pairs with the white text of SetProColors; each setter notifies only
            // when the color actually changes.
            TextColor = Color.Black;
            BackgroundColor = Color.FromHex("#eceff1");
            _presetBkOkColor = "#43ba49";
            _presetBkErrorColor = "#f20202";
            _presetFgOkColor = "#ffffff";
            _presetFgErrorColor = "#ffffff";
            IndicatorColor = Color.Lime;
        }
        public Color TextColor { 
            get
            {
                return _textColor;
            }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }

        /// <summary>
        /// Public fields despite the underscore names; only SetProColors and SetFreeColors assign
        /// them, with identical values in both.
        /// </summary>
        public string _presetBkOkColor;
        public string _presetBkErrorColor;
        public string _presetFgErrorColor;
        public string _presetFgOkColor;
    }
}
