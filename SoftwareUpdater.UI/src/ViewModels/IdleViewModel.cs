/*
 * Defines two small selectable-item view models, SupportedLanguage and ColorScheme. Each pairs an
 * identifier (a LanguageCode or an integer id) with a description, an item color, a background
 * color and a text color. Every setter in both classes compares the old and new values and calls
 * OnPropertyChanged only on a change. Both classes implement the base color methods identically:
 * they set BackgroundColor and SWUTextColor and leave LanguageColor or SchemeColor as assigned.
 * SettingsViewModel keeps a list of each type and forwards its own color calls to every item.
 */
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    /// <summary>
    /// LanguageCode and LanguageDescription are set independently; nothing here keeps the code and
    /// its text in step.
    /// </summary>
    public class SupportedLanguage : ViewModelBase
    {
        #region Private Fields

        private string _languageDescription;
        private SoftwareUpdater.Models.Enums.LanguageCode _languageCode;
        private Color _languageColor;
        private Color _backgroundColor;
        private Color _swuTextColor;

        #endregion Private Fields

        #region Public Properties

        public string LanguageDescription
        {
            get
            {
                return _languageDescription;
            }

            // Assigning the same string again, or null when the field is already null, raises
            // nothing; only a different value fires LanguageDescription.
            set
            {
                if (_languageDescription != value)
                {
                    _languageDescription = value;
                    OnPropertyChanged("LanguageDescription");
                }
            }
        }

        public SoftwareUpdater.Models.Enums.LanguageCode LanguageCode
        {
            get
            {
                return _languageCode;
            }

            set
            {
                if (_languageCode != value)
                {
                    _languageCode = value;
                    OnPropertyChanged("LanguageCode");
                }
            }
        }

        /// <summary>
        /// Neither color method writes LanguageColor, so it keeps whatever a caller last assigned
        /// across scheme switches.
        /// </summary>
        public Color LanguageColor
        {
            get
            {
                return _languageColor;
            }

            set
            {
                if (_languageColor != value)
                {
                    _languageColor = value;
                    OnPropertyChanged("LanguageColor");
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

        public Color SWUTextColor
        {
            get
            {
                return _swuTextColor;
            }
            set
            {
                if (_swuTextColor != value)
                {
                    _swuTextColor = value;
                    OnPropertyChanged("SWUTextColor");
                }
            }
        }
        #endregion Public Properties

        #region Public Methods
        public override void SetProColors()
        {

            // The pro and free values mirror ColorScheme's, so both item kinds switch together
            // when SettingsViewModel forwards a call.
            this.BackgroundColor = Color.FromHex("#263238");
            this.SWUTextColor = Color.FromHex("#eceff1");
        }
        public override void SetFreeColors()
        {

            this.BackgroundColor = Color.FromHex("#eceff1");
            // Free text uses the named Color.Black rather than a hex string, while the background
            // comes from FromHex.
            this.SWUTextColor = Color.Black;
        }
        #endregion Public Methods
    }

    /// <summary>
    /// SchemeId is only stored and compared here; nothing in this class maps the id to colors or
    /// applies a scheme.
    /// </summary>
    public class ColorScheme : ViewModelBase
    {
        #region Private Fields

        private string _schemeDescription;
        private int _schemeId;
        private Color _schemeColor;
        private Color _backgroundColor;
        private Color _swuTextColor;

        #endregion Private Fields

        #region Public Properties

        public string SchemeDescription
        {
            get
            {
                return _schemeDescription;
            }

            set
            {
                if (_schemeDescription != value)
                {
                    _schemeDescription = value;
                    OnPropertyChanged("SchemeDescription");
                }
            }
        }

        public int SchemeId
        {
            get
            {
                return _schemeId;
            }

            set
            {
                // This is an integer comparison, so assigning 2 and then 2 again raises one
                // notification.
                if (_schemeId != value)
                {
                    _schemeId = value;
                    OnPropertyChanged("SchemeId");
                }
            }
        }

        public Color SchemeColor
        {
            get
            {
                return _schemeColor;
            }

            set
            {
                // SchemeColor is separate from the background and text colors, and neither color
                // method changes it.
                if (_schemeColor != value)
                {
                    _schemeColor = value;
                    OnPropertyChanged("SchemeColor");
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

        public Color SWUTextColor
        {
            get
            {
                return _swuTextColor;
            }

            set
            {
                if (_swuTextColor != value)
                {
                    _swuTextColor = value;
                    OnPropertyChanged("SWUTextColor");
                }
            }
        }
        #endregion Public Properties

        #region Public Methods
        public override void SetProColors()
        {

            this.BackgroundColor = Color.FromHex("#263238");
            this.SWUTextColor = Color.FromHex("#eceff1");
        }

        public override void SetFreeColors()
        {

            // The free values are the same background and black text as
            // SupportedLanguage.SetFreeColors.
            this.BackgroundColor = Color.FromHex("#eceff1");
            this.SWUTextColor = Color.Black;
        }
        #endregion Public Methods
    }
}
