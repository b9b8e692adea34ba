/*
 * Backs one software entry in an update list: it holds the item's identity and version data, and
 * exposes bindable text, color and visibility state that raises OnPropertyChanged when it changes.
 * The constructor wraps OnClicked in btnClickCommand, so tapping the bound button raises
 * OnUpdateClicked with this item as sender, and listeners decide what the update does. IsUpToDate
 * keeps IsOutdate as its inverse. The two color-set overrides choose the item's background and
 * text colors for the free or pro look.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Resources;

namespace SoftwareUpdater.UI.ViewModels
{
    /// <summary>
    /// Most setters compare with the stored value and stay silent when nothing changed. IsUpToDate,
    /// IsOutdate and IsUpdateButtonEnabled notify on every assignment, even when the value is the
    /// same.
    /// </summary>
    public class SoftwareViewModel : ViewModelBase
    {
        private string _versionText;
        private Color _swItemBackgroundColor;
        private Color _swItemTextColor;
        private Color _swItemUpdateTextColor;
        private bool _isUpToDate;
        private bool _isUpdateButtonEnabled;
        private bool _isOutdate;
        private bool _showLabel;
        private bool _showUpdateButton;
        private string _labelText;
        private string _updateText;
        private Color _labelColor;
        private string _buttonText;
        private Color _buttonTextColor;
        private bool _isUpdateInProgress;
        private string _appTypeIcon;
        private string _appTypeText;

        /// <summary>
        /// Created once in the constructor; replacing it after binding gives no change notice,
        /// since this is a plain auto-property.
        /// </summary>
        public ICommand btnClickCommand { get; set; }
        /// <summary>
        /// Id through Info and the other auto-properties below raise no notification, so a bound
        /// view only sees values set before it reads them.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string Vendor { get; set; }
        public string Info { get; set; }
        public string LocalizedAction { get; set; }
        public string VersionText
        {
            get { return _versionText; }
            set
            {
                if (_versionText != value)
                {
                    _versionText = value;
                    OnPropertyChanged("VersionText");
                }
            }
        }
        /// <summary>
        /// Color is a value type, so the inequality check compares channel values, not references.
        /// </summary>
        public Color SWItemBackgroundColor
        {
            get { return _swItemBackgroundColor; }
            set
            {
                if (_swItemBackgroundColor != value)
                {
                    _swItemBackgroundColor = value;
                    OnPropertyChanged("SWItemBackgroundColor");
                }
            }
        }
        public Color SWItemTextColor
        {
            get { return _swItemTextColor; }
            set
            {
                if (_swItemTextColor != value)
                {
                    _swItemTextColor = value;
                    OnPropertyChanged("SWItemTextColor");
                }
            }
        }
        public Color SWItemUpdateTextColor
        {
            get { return _swItemUpdateTextColor; }
            set
            {
                if (_swItemUpdateTextColor != value)
                {
                    _swItemUpdateTextColor = value;
                    OnPropertyChanged("SWItemUpdateTextColor");
                }
            }
        }

        /// <summary>
        /// Raised only by OnClicked, with this item as sender and null event args.
        /// </summary>
        public event EventHandler OnUpdateClicked;

        public string Path { get; set; }
        public string LogoUrl { get; set; }
        public string DownloadUrl { get; set; }
        /// <summary>
        /// Assigning here also sets IsOutdate to the opposite value, so bindings on either flag
        /// stay complementary. Setting IsOutdate directly does not change this flag.
        /// </summary>
        public bool IsUpToDate
        {
            get { return _isUpToDate; }
            set
            {
               _isUpToDate = value;
                OnPropertyChanged("IsUpToDate");
                IsOutdate = !_isUpToDate;
            }
        }
        /// <summary>
        /// Starts true from the constructor; a bool field would otherwise default to false.
        /// </summary>
        public bool IsUpdateButtonEnabled
        {
            get { return _isUpdateButtonEnabled; }
            set
            {
                _isUpdateButtonEnabled = value;
                OnPropertyChanged("IsUpdateButtonEnabled");
            }
        }
        public bool IsOutdate
        {
            get { return _isOutdate; }
            set
            {
                _isOutdate = value;
                OnPropertyChanged("IsOutdate");
            }
        }
        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                if (_showLabel != value)
                {
                    _showLabel = value;
                    OnPropertyChanged("ShowLabel");
                }
            }
        }
        public bool ShowUpdateButton
        {
            get { return _showUpdateButton; }
            set
            {
                if (_showUpdateButton != value)
                {
                    _showUpdateButton = value;
                    OnPropertyChanged("ShowUpdateButton");
                }
            }
        }
        public string StatusImage { get; set; }
        public string LabelText
        {
            get { return _labelText; }
            set
            {
                if (_labelText != value)
                {
                    _labelText = value;
                    OnPropertyChanged("LabelText");
                }
            }
        }
        public string UpdateText
        {
            get { return _updateText; }
            set
            {
                if(_updateText != value)
                {
                    _updateText = value;
                    OnPropertyChanged("UpdateText");
                }
            } 
        }
        public Color LabelColor
        {
            get { return _labelColor; }
            set
            {
                if (_labelColor != value)
                { 
                    _labelColor = value;
                    OnPropertyChanged("LabelColor");
                }
            }
        }
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (_buttonText != value)
                {
                    _buttonText = value;
                    OnPropertyChanged("ButtonText");
                }
            }
        }
        public Color ButtonTextColor
        {
            get { return _buttonTextColor; }
            set
            {
                if (_buttonTextColor != value)
                {
                    _buttonTextColor = value;
                    OnPropertyChanged("ButtonTextColor");
                }
            }
        }
        public bool IsUpdateInProgress
        {
            get { return _isUpdateInProgress; }
            set
            {
                if (_isUpdateInProgress != value)
                {
                    _isUpdateInProgress = value;
                    OnPropertyChanged("IsUpdateInProgress");
                }
            }
        }
        public string AppTypeIcon
        {
            get{ return _appTypeIcon; }
            set
            {
                if (_appTypeIcon != value)
                {
                    _appTypeIcon = value;
                    OnPropertyChanged("AppTypeIcon");
                }
            }
        }
        public string AppTypeText
        {
            get { return _appTypeText; }
            set
            {
                if(_appTypeText != value)
                {
                    _appTypeText = value;
                    OnPropertyChanged("AppTypeText");
                }
            }
        }

        public SoftwareUpdater.Models.Enums.SoftwareType SoftwareType { get; set; }
        public string Version { get; set; }
        public string NewVersion { get; set; }
        public bool IsUpdateRecommended { get; set; }
        public bool IsRestartRequired { get; set; }
        public bool IsUpdateInstalled { get; set; }

        /// <summary>
        /// Uses the null-conditional invoke, so a click with no subscribers does nothing and throws
        /// nothing.
        /// </summary>
        public void OnClicked()
        {
            OnUpdateClicked?.Invoke(this, null);
        }

        public SoftwareViewModel()
        {
            // Command from Xamarin.Forms wraps the parameterless OnClicked; no can-execute check
            // is given, so the command always reports it can run.
            btnClickCommand = new Command(OnClicked);
            IsUpdateButtonEnabled = true;
        }

        /// <summary>
        /// Overrides the base color hook; only the three item colors change, and each setter
        /// notifies only if its color differs.
        /// </summary>
        public override void SetFreeColors()
        {
            SWItemBackgroundColor = Color.FromHex("#fafafa");
            SWItemTextColor = Color.FromHex("#263238");
            // The update-text color is the same value in both SetFreeColors and SetProColors, so
            // switching modes leaves it unchanged.
            SWItemUpdateTextColor = Color.FromHex("#02a2f2");
        }

        public override void SetProColors()
        {
            // Unlike SetFreeColors, the text color here is Color.White rather than a hex value.
            SWItemBackgroundColor = Color.FromHex("#444f54");
            SWItemTextColor = Color.White;
            SWItemUpdateTextColor = Color.FromHex("#02a2f2");
        }
        /// <summary>
        /// Returns the inherited hash, so hashing behaves exactly as in the base class.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
