/*
 * Holds the display state for one entry in an update history list: text fields describing a piece
 * of software and its versions, plus three colors for the item's background, main text and version
 * text. Only VersionText, AppTypeText and the three colors call OnPropertyChanged, and only when
 * the new value differs from the stored one. SetProColors and SetFreeColors override the base
 * class methods and overwrite all three colors at once, so whichever ran last decides the item's
 * look.
 */
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    public class HistoryItemViewModel : ViewModelBase
    {
        #region Private Fields

        private string _versionText;
        private string _appTypeText;
        private Color _swItemBackgroundColor;       
        private Color _swItemColor;
        private Color _swItemVersionColor;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Name, Version, NewVersion, LogoUrl, AppTypeIcon, UpdateDateText and SoftwareType are
        /// plain auto-properties that raise no change notification, so a value assigned after a
        /// binding has read them is not announced.
        /// </summary>
        public string Name { get; set; }

        public string VersionText
        {
            get
            {
                return _versionText;
            }

            set
            {
                // The inequality guard skips the notification when the same text is assigned
                // again, so setting "1.2" twice raises one event.
                if (_versionText != value)
                {
                    _versionText = value;
                    OnPropertyChanged("VersionText");
                }
            }
        }

        public string Version { get; set; }

        public string NewVersion { get; set; }

        public string LogoUrl { get; set; }

        public string AppTypeIcon { get; set; }

        public string AppTypeText
        {
            get
            {
                return _appTypeText;
            }

            set
            {
                if (_appTypeText != value)
                {
                    _appTypeText = value;
                    OnPropertyChanged("AppTypeText");
                }
            }
        }

        public Color SWItemBackgroundColor
        {
            get
            {
                return _swItemBackgroundColor;
            }

            set
            {
                // Color is compared by value, so reassigning an equal color raises nothing.
                if (_swItemBackgroundColor != value)
                {
                    _swItemBackgroundColor = value;
                    OnPropertyChanged("SWItemBackgroundColor");
                }
            }
        }       
        
        public Color SWItemColor
        {
            get
            {
                return _swItemColor;
            }

            set
            {
                if (_swItemColor != value)
                {
                    _swItemColor = value;
                    OnPropertyChanged("SWItemColor");
                }
            }
        }

        public Color SWItemVersionColor
        {
            get
            {
                return _swItemVersionColor;
            }

            set
            {
                if (_swItemVersionColor != value)
                {
                    _swItemVersionColor = value;
                    OnPropertyChanged("SWItemVersionColor");
                }
            }
        }
           
        public string UpdateDateText { get; set; }

        public SoftwareUpdater.Models.Enums.SoftwareType SoftwareType { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override void SetProColors()
        {
            // Each color method sets all three colors, so switching from one to the other leaves
            // no color from the previous scheme behind.
            this.SWItemBackgroundColor = Color.FromHex("#444f54");
            this.SWItemColor = Color.White;
            this.SWItemVersionColor = Color.FromHex("#b3bdc1");
        }

        public override void SetFreeColors()
        {
            this.SWItemBackgroundColor = Color.White;
            this.SWItemColor = Color.Black;
            this.SWItemVersionColor = Color.Black;
        }

        #endregion Public Methods

    }
}
