/*
 * Holds label texts, a version string, a list of SupportedLanguage choices, a list of ColorScheme
 * choices, and the page's own background and text colors. Every setter notifies only when the
 * value differs, and the two list setters compare references. The color overrides set this
 * object's two colors and then forward the same call to every scheme and every language item, so
 * one call restyles the page and both choice lists together. Both lists must be assigned before
 * either color method runs.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// The label texts are plain strings assigned by a caller; this class does not derive them
        /// from SupportedLanguages or from any selection.
        /// </summary>
        private string _softwareUpdaterVersion;
        private string _aboutText;
        private string _productText;
        private string _versionText;
        private string _publisherText;
        private string _webSiteText;
        private string _selectLanguageText;
        private string _colorSchemeText;
        private string _settingsText;
        /// <summary>
        /// These are List&lt;T&gt;, not observable collections, so adding or removing items is not
        /// announced; assign a new list instead.
        /// </summary>
        private List<SupportedLanguage> _supportedLanguages;
        private List<ColorScheme> _colorSchemas;
        private Color _backgroundColor;
        private Color _swuTextColor;

        #endregion Private Fields

        #region Public Properties

        public string SoftwareUpdaterVersion
        {
            get
            {
                return _softwareUpdaterVersion;
            }
            set
            {
                if (_softwareUpdaterVersion != value)
                {
                    _softwareUpdaterVersion = value;
                    OnPropertyChanged("SoftwareUpdaterVersion");
                }
            }
        }

        public string AboutText
        {
            get
            {
                return _aboutText;
            }

            set
            {
                if (_aboutText != value)
                {
                    _aboutText = value;
                    OnPropertyChanged("AboutText");
                }
            }
        }

        public string ProductText
        {
            get
            {
                return _productText;
            }

            set
            {
                if (_productText != value)
                {
                    _productText = value;
                    OnPropertyChanged("ProductText");
                }
            }
        }

        public string VersionText
        {
            get
            {
                return _versionText;
            }

            set
            {
                if (_versionText != value)
                {
                    _versionText = value;
                    OnPropertyChanged("VersionText");
                }
            }
        }

        public string PublisherText
        {
            get
            {
                return _publisherText;
            }

            set
            {
                if (_publisherText != value)
                {
                    _publisherText = value;
                    OnPropertyChanged("PublisherText");
                }
            }
        }

        public string WebSiteText
        {
            get
            {
                return _webSiteText;
            }

            set
            {
                if (_webSiteText != value)
                {
                    _webSiteText = value;
                    OnPropertyChanged("WebSiteText");
                }
            }
        }

        public string SelectLanguageText
        {
            get
            {
                return _selectLanguageText;
            }

            set
            {
                if (_selectLanguageText != value)
                {
                    _selectLanguageText = value;
                    OnPropertyChanged("SelectLanguageText");
                }
            }
        }

        public string ColorSchemeText
        {
            get
            {
                return _colorSchemeText;
            }

            set
            {
                if (_colorSchemeText != value)
                {
                    _colorSchemeText = value;
                    OnPropertyChanged("ColorSchemeText");
                }
            }
        }

        public string SettingsText
        {
            get
            {
                return _settingsText;
            }

            set
            {
                if (_settingsText != value)
                {
                    _settingsText = value;
                    OnPropertyChanged("SettingsText");
                }
            }
        }

        public List<SupportedLanguage> SupportedLanguages
        {
            get
            {
                return _supportedLanguages;
            }
            set
            {
                // This is a reference comparison. If list A is changed in place and then A is
                // assigned again, no notification is raised, so a new instance is needed for
                // bindings to reread it.
                if (_supportedLanguages != value)
                {
                    _supportedLanguages = value;
                    OnPropertyChanged("SupportedLanguages");
                }
            }
        }

        public List<ColorScheme> ColorSchemas
        {
            get
            {
                return _colorSchemas;
            }

            set
            {
                if (_colorSchemas != value)
                {
                    _colorSchemas = value;
                    OnPropertyChanged("ColorSchemas");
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
            // The page colors change and notify before any item is restyled.
            this.BackgroundColor = Color.FromHex("#263238");
            this.SWUTextColor = Color.FromHex("#eceff1");
            // If ColorSchemas is null, this foreach throws NullReferenceException after the page
            // colors have already changed, and SupportedLanguages is then never restyled.
            foreach (var item in ColorSchemas)
            {              
                   // Each scheme switches its BackgroundColor and SWUTextColor and keeps its
                   // SchemeColor.
                   item.SetProColors();
            }

            foreach (var item in SupportedLanguages)
            {
                // Language items get the same background and text values as this page, so the page
                // and both lists end up matching.
                item.SetProColors();
            }
        }

        public override void SetFreeColors()
        {
            // The order is the same as in SetProColors: page colors, then schemes, then languages.
            // An empty list just skips its loop.
            this.BackgroundColor = Color.FromHex("#eceff1");
            this.SWUTextColor = Color.Black;
            foreach (var item in ColorSchemas)
            {
               
                    item.SetFreeColors();
               
            }

            foreach (var item in SupportedLanguages)
            {
                item.SetFreeColors();
            }
        }

        #endregion Public Methods
    }
}
