/*
 * Holds the display state of one software item in an update list, for Xamarin.Forms bindings. Most
 * display properties keep a backing field and call the inherited OnPropertyChanged only when the
 * new value differs from the stored one. Identity, version and install data are plain
 * auto-properties that raise no notification. Setting IsUpToDate also sets IsOutdate to its
 * inverse. The two colour-scheme overrides write fixed item and button colours and enable the item
 * button, leaving LabelColor and ButtonTextColor to other code.
 */
using System;
using SoftwareUpdater.Models.Enums;
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    public class OutdatedSoftwareViewModel : ViewModelBase
    {
        #region private fields

        /// <summary>
        /// Backing fields for the notifying properties below. Until they are set they hold type
        /// defaults: strings are null, flags are false and the font size is 0.
        /// </summary>
        private string _versionText;
        private bool _isUpToDate;
        private bool _isOutdate;
        private bool _showLabel;
        private bool _showUpdatedTick;
        private bool _showUpdateButton;
        private string _labelText;
        private int _buttonFontSize;
        private string _updateAvailableText;
        private Color _labelColor;
        private string _buttonText;
        private Color _buttonTextColor;
        private Color _buttonBackgroundColor;
        private bool _isUpdateInProgress;
        private string _appTypeIcon;
        private string _appTypeText;
        private Color _swItemNameColor;
        private Color _swItemVersionColor;
        private Color _swItemBackgroundColor;
        private bool _isSoftwareButtonEnabled;

        #endregion

        /// <summary>
        /// Overall uppdate status
        /// </summary>
        public SoftwareUpdateStatus UpdateStatus { get; set; }

        /// <summary>
        /// Id and the other auto-properties up to DownloadUrl store values without calling
        /// OnPropertyChanged, so a binding made before a later change is not told of it.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string Vendor { get; set; }

        public string Info { get; set; }

        public string LocalizedAction { get; set; }

        public string VersionText
        {
            get => this._versionText;
            set
            {
                // String != compares by value, ordinally. Null and the empty string count as
                // different, so replacing null with "" still notifies.
                if (this._versionText != value)
                {
                    this._versionText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string Path{ get; set; }

        public string LogoUrl{ get; set; }

        public string DownloadUrl{ get; set; }

        public bool IsUpToDate
        {
            get => this._isUpToDate;
            // Unlike most setters here, this one has no equality check. It notifies on every
            // assignment, even when the value is unchanged. Setting true gives IsUpToDate true and
            // IsOutdate false, with two notifications in that order.
            set
            {
                this._isUpToDate = value;
                this.OnPropertyChanged();

                // Reads the field after it has been assigned, so IsOutdate always gets the inverse
                // of the new value, never the old one.
                this.IsOutdate = !this._isUpToDate;
            }
        }

        public bool IsOutdate
        {
            get => this._isOutdate;
            // Also notifies without an equality check. It does not update IsUpToDate, so setting
            // IsOutdate directly can leave both flags true or both false.
            set
            {
                this._isOutdate = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines whether status label is shown
        /// </summary>
        public bool ShowLabel
        {
            get => this._showLabel;
            set
            {
                // ShowLabel, ShowUpdatedTick and ShowUpdateButton do not clear one another.
                // Callers must set all three so that the intended single element is shown.
                if (this._showLabel != value)
                {
                    this._showLabel = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether tick mark icon is shown instead of label
        /// </summary>
        public bool ShowUpdatedTick
        {
            get => this._showUpdatedTick;
            set
            {
                if (this._showUpdatedTick != value)
                {
                    this._showUpdatedTick = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whteher "Update" button is shown instead of label or icon
        /// </summary>
        public bool ShowUpdateButton
        {
            get => this._showUpdateButton;
            set
            {
                if (this._showUpdateButton != value)
                {
                    this._showUpdateButton = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string LabelText
        {
            get => this._labelText;
            set
            {
                if (this._labelText != value)
                {
                    this._labelText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public int ButtonFontSize
        {
            get => this._buttonFontSize;
            set
            {
                // No range check is made, so 0 or a negative size is stored and notified as given.
                if(this._buttonFontSize != value)
                {
                    this._buttonFontSize = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string UpdateAvailableText
        {
            get => this._updateAvailableText;
            set
            {
                if (this._updateAvailableText != value)
                {
                    this._updateAvailableText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Color LabelColor
        {
            get => this._labelColor;
            set
            {
                // Color is a value type compared with ==, so assigning an equal colour raises no
                // notification. Neither scheme method sets LabelColor.
                if (this._labelColor != value)
                {
                    this._labelColor = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string ButtonText
        {
            get => this._buttonText;
            set
            {
                if (this._buttonText != value)
                {
                    this._buttonText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Color ButtonTextColor
        {
            get => this._buttonTextColor;
            set
            {
                // ButtonTextColor is not touched by SetProColors or SetFreeColors, so it keeps
                // whatever other code last assigned.
                if (this._buttonTextColor != value)
                {
                    this._buttonTextColor = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Color ButtonBackgroundColor
        {
            get => this._buttonBackgroundColor;
            set
            {
                if (this._buttonBackgroundColor != value)
                {
                    this._buttonBackgroundColor = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set this to true when Button Text is set to "UPDATING..." so we can disable background colour of SW item and name text.
        /// </summary>
        public bool IsUpdateInProgress
        {
            get => this._isUpdateInProgress;
            set
            {
                // Setting this flag only stores it and notifies. No colour or button property in
                // this class changes in response to it.
                if (this._isUpdateInProgress != value)
                {
                    this._isUpdateInProgress = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string AppTypeIcon
        {
            get => this._appTypeIcon;
            set
            {
                if (this._appTypeIcon != value)
                {
                    this._appTypeIcon = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string AppTypeText
        {
            get => this._appTypeText;
            set
            {
                if (this._appTypeText != value)
                {
                    this._appTypeText = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Color SWItemNameColor
        {
            get => this._swItemNameColor;
            set
            {
                if (this._swItemNameColor != value)
                {
                    this._swItemNameColor = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Color SWItemVersionColor
        {
            get => this._swItemVersionColor;
            set
            {
                if (this._swItemVersionColor != value)
                {
                    this._swItemVersionColor = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public Color SWItemBackgroundColor
        {
            get => this._swItemBackgroundColor;
            set
            {
                if (this._swItemBackgroundColor != value)
                {
                    this._swItemBackgroundColor = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True to enable, false to disable button
        /// </summary>
        public bool IsSoftwareButtonEnabled
        {
            get => this._isSoftwareButtonEnabled;
            set
            {
                // Both scheme methods set this to true, and nothing in this class sets it to
                // false.
                if (this._isSoftwareButtonEnabled != value)
                {
                    this._isSoftwareButtonEnabled = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Software type
        /// </summary>
        public SoftwareType SoftwareType { get; set; }


        /// <summary>
        /// Current version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// New version
        /// </summary>
        public string NewVersion { get; set; }

       /// <summary>
       /// IsUpdateRecommended, IsRestartRequired and IsUpdateInstalled are plain flags without
       /// notification, like the other auto-properties.
       /// </summary>
       public bool IsUpdateRecommended { get; set; }

       public bool IsRestartRequired { get; set; }

       /// <summary>
       /// Indicates that update has been installed
       /// </summary>
       public bool IsUpdateInstalled { get; set; }

        /// <summary>
        /// If update is downloaded, spis software item in MSI and there is no external checker.
        /// </summary>
       public bool IsRunInstallerRequired { get; internal set; }

        /// <summary>
        /// Local path to downloaded MSI SW installer.
        /// </summary>
       public string InstallerPath { get; internal set; }

        /// <summary>
        /// Writes four colours through their notifying setters, then enables the button. Calling it
        /// twice in a row raises no notifications the second time, because every value is already
        /// equal. The button background is given the same value as the item background.
        /// </summary>
        public override void SetProColors()
        {
            this.SWItemNameColor = Color.White;
            this.SWItemVersionColor = Color.FromHex("#b3bdc1");
            this.SWItemBackgroundColor = Color.FromHex("#444f54");
            this.ButtonBackgroundColor = Color.FromHex("#444f54");

            // Enabling here means an item whose button was disabled earlier becomes usable again
            // after a scheme switch.
            this.IsSoftwareButtonEnabled = true;
        }

        /// <summary>
        /// Same shape as SetProColors, with a different fixed set of values. Again the button
        /// background matches the item background, and LabelColor and ButtonTextColor stay as they
        /// are.
        /// </summary>
        public override void SetFreeColors()
        {
            this.SWItemNameColor = Color.Black;
            this.SWItemVersionColor = Color.FromHex("#263238");
            this.SWItemBackgroundColor = Color.White;
            this.ButtonBackgroundColor = Color.White;

            // Sets the same enabled state as the pro scheme, so switching in either direction
            // never disables the button.
            this.IsSoftwareButtonEnabled = true;
        }
    }
}
