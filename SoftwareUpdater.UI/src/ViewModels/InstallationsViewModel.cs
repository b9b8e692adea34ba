/*
 * Holds bindable state for a screen with a message, a confirm button, a progress bar, an activity
 * indicator, a password entry with its own error text, a main body and a general error view. Every
 * setter uses an inequality guard, so OnPropertyChanged fires only when the value actually
 * changes. No property sets another, so keeping the visibility flags consistent (for example
 * hiding the main body when ShowErrorOccurred turns on) falls to the caller. The color overrides
 * touch only SWUTextColor.
 */
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    public class InstallationsViewModel : ViewModelBase
    {
        #region Private Fields

        private string _messageText;
        private string _confirmButtonText;
        private bool _isProgressBarEnabled;
        private bool _isActivityIndicatorEnabled;
        private bool _isConfirmButtonVisible;
        /// <summary>
        /// No range is enforced here, so any double a caller assigns is stored and announced.
        /// </summary>
        private double _progressBarProgress;
        /// <summary>
        /// PasswordText and UserPasswordText are two separate strings with separate notifications;
        /// nothing here copies one into the other or compares them.
        /// </summary>
        private string _passwordText;
        private string _userPasswordText;
        private bool _isUserPasswordVisible;
        private bool _showPasswordError;
        private bool _isMainBodyVisible;
        private bool _showErrorOccurred;
        /// <summary>
        /// Backs UserPasswordErrorText, despite the shorter field name.
        /// </summary>
        private string _passwordErrorText;
        private Color _swuTextColor;
        private string _errorOccurredText;

        #endregion Private Fields

        #region Public Properties

        public string MessageText
        {
            get
            {
                return _messageText;
            }

            set
            {
                if (_messageText != value)
                {
                    _messageText = value;
                    OnPropertyChanged("MessageText");
                }
            }
        }

        public string ConfirmButtonText
        {
            get
            {
                return _confirmButtonText;
            }

            set
            {
                if (_confirmButtonText != value)
                {
                    _confirmButtonText = value;
                    OnPropertyChanged("ConfirmButtonText");
                }
            }
        }

        /// <summary>
        /// IsProgressBarEnabled and IsActivityIndicatorEnabled are separate flags; both can be true
        /// at once, since neither setter clears the other.
        /// </summary>
        public bool IsProgressBarEnabled
        {
            get
            {
                return _isProgressBarEnabled;
            }

            set
            {
                if (_isProgressBarEnabled != value)
                {
                    _isProgressBarEnabled = value;
                    OnPropertyChanged("IsProgressBarEnabled");
                }
            }
        }

        public bool IsActivityIndicatorEnabled
        {
            get
            {
                return _isActivityIndicatorEnabled;
            }

            set
            {
                if (_isActivityIndicatorEnabled != value)
                {
                    _isActivityIndicatorEnabled = value;
                    OnPropertyChanged("IsActivityIndicatorEnabled");
                }
            }
        }

        /// <summary>
        /// IsConfirmButtonVisible and ConfirmButtonText are separate, so hiding the button keeps
        /// its text for the next time it is shown.
        /// </summary>
        public bool IsConfirmButtonVisible
        {
            get
            {
                return _isConfirmButtonVisible;
            }

            set
            {
                if (_isConfirmButtonVisible != value)
                {
                    _isConfirmButtonVisible = value;
                    OnPropertyChanged("IsConfirmButtonVisible");
                }
            }
        }

        public double ProgressBarProgress
        {
            get
            {
                return _progressBarProgress;
            }

            set
            {
                // This is an exact double comparison: 0.5 then 0.5 raises once, while 0.5 then
                // 0.5000001 raises again, so every small progress step notifies.
                if (_progressBarProgress != value)
                {
                    _progressBarProgress = value;
                    OnPropertyChanged("ProgressBarProgress");
                }
            }
        }

        public string PasswordText
        {
            get
            {
                return _passwordText;
            }

            set
            {
                if (_passwordText != value)
                {
                    _passwordText = value;
                    OnPropertyChanged("PasswordText");
                }
            }
        }

        public string UserPasswordText
        {
            get
            {
                return _userPasswordText;
            }
            set
            {
                if (_userPasswordText != value)
                {
                    _userPasswordText = value;
                    OnPropertyChanged("UserPasswordText");
                }
            }
        }

        public bool IsUserPasswordVisible
        {
            get
            {
                return _isUserPasswordVisible;
            }

            set
            {
                if (_isUserPasswordVisible != value)
                {
                    _isUserPasswordVisible = value;
                    OnPropertyChanged("IsUserPasswordVisible");
                }
            }
        }

        public bool ShowPasswordError
        {
            get
            {
                return _showPasswordError;
            }

            set
            {
                // ShowPasswordError and UserPasswordErrorText are independent; setting the flag
                // does not fill or clear the text.
                if (_showPasswordError != value)
                {
                    _showPasswordError = value;
                    OnPropertyChanged("ShowPasswordError");
                }
            }
        }

        public bool IsMainBodyVisible
        {
            get
            {
                return _isMainBodyVisible;
            }

            set
            {
                if (_isMainBodyVisible != value)
                {
                    _isMainBodyVisible = value;
                    OnPropertyChanged("IsMainBodyVisible");
                }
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
                // Turning the error view on does not change IsMainBodyVisible,
                // IsProgressBarEnabled or IsActivityIndicatorEnabled; each must be set separately.
                if (_showErrorOccurred != value)
                {
                    _showErrorOccurred = value;
                    OnPropertyChanged("ShowErrorOccurred");
                }
            }
        }

        public string UserPasswordErrorText
        {
            get
            {
                return _passwordErrorText;
            }

            set
            {
                // Because of the guard, showing the same error text a second time raises nothing
                // the second time.
                if (_passwordErrorText != value)
                {
                    _passwordErrorText = value;
                    OnPropertyChanged("UserPasswordErrorText");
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

        /// <summary>
        /// Guarded and notifying, so the text can be replaced while the error view is visible and
        /// bindings will follow.
        /// </summary>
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
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only SWUTextColor differs between the two schemes here; this view model has no
        /// background color of its own.
        /// </summary>
        public override void SetProColors()
        {
            this.SWUTextColor = Color.FromHex("#eceff1");
        }

        public override void SetFreeColors()
        {
            this.SWUTextColor = Color.Black;
        }
        #endregion Public Methods
    }
}
