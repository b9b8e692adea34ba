/*
 * Backs a history page: an observable collection of HistoryItemViewModel entries, two visibility
 * flags and a background color. ShowErrorOccurred drives ShowUpdatesList to its opposite, so when
 * set through it the list and the error view never show together. The color overrides change only
 * BackgroundColor; the entries have their own color methods, which nothing here calls.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace SoftwareUpdater.UI.ViewModels
{
    public class HistoryViewModel : ViewModelBase
    {
        #region Private Fields

        private ObservableCollection<HistoryItemViewModel> _updatedSoftwareList;
        private bool _showUpdatesList;
        private bool _showErrorOccurred;
        private Color _backgroundColor;

        #endregion Private Fields

        #region Public Properties

        public ObservableCollection<HistoryItemViewModel> UpdatedSoftwareList
        {
            get
            {
                return _updatedSoftwareList;
            }
            // There is no equality guard, so assigning the same collection again still raises the
            // notification and makes bindings reread it.
            set
            {
                _updatedSoftwareList = value;
                OnPropertyChanged("UpdatedSoftwareList");
            }
        }

        public bool ShowUpdatesList
        {
            get
            {
                return _showUpdatesList;
            }

            set
            {
                _showUpdatesList = value;
                OnPropertyChanged("ShowUpdatesList");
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
                // Runs after the error flag's own notification. For example, true here makes
                // ShowUpdatesList false; assigning ShowUpdatesList directly afterwards can leave
                // both flags true.
                ShowUpdatesList = !_showErrorOccurred;
            }
        }

        /// <summary>
        /// Unlike the properties around it, its setter announces nothing.
        /// </summary>
        public string ErrorOccurredText { get; set; }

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
        #endregion Public Properties

        #region Public Methods

        public override void SetProColors()
        {
            this.BackgroundColor = Color.FromHex("#263238");
        }
        public override void SetFreeColors()
        {
            this.BackgroundColor = Color.FromHex("#eceff1");
        }
        #endregion Public Methods
    }
}
