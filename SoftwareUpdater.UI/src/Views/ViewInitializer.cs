namespace SoftwareUpdater.UI.Views
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using SoftwareUpdater.Models;
    using SoftwareUpdater.Models.Entities;
    using SoftwareUpdater.Models.Interfaces;

    /// <summary>
    /// Wires one view to dispatcher events and drives its build and refresh cycle; a view passed to
    /// InitView is built and updated before the call returns.
    /// </summary>
    public class ViewInitializer : IViewInitializer
    {
        private IView _view;
        private IEventDispatcher _eventsDispatcher;

        /// <summary>
        /// Manual reset event that indicates whether the data is being updated
        /// </summary>
        private ManualResetEvent _viewModelUpdating = new ManualResetEvent(true);

        /// <summary>
        /// Set while one language refresh is pending so repeated language events collapse into a
        /// single background translation.
        /// </summary>
        private bool _changeLanguageRequestQueued = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewInitializer"/> class.
        /// </summary>
        public ViewInitializer()
        {
        }

        public void InitView(IView view, IEventDispatcher eventsDispatcher)
        {
            this._view = view;
            this._eventsDispatcher = eventsDispatcher;
            this._eventsDispatcher.OnLanguageChanged += this.OnLanguageSelectedChanged;
            this._eventsDispatcher.OnUserLicense += this.OnProVersion;
            this._eventsDispatcher.OnColorSchemeChanged += this.OnColorSchemeChanged;
            // Build must come first so UpdateViewModel works on a view model that already exists.
            this.BuildViewModel();
            this.UpdateViewModel();
        }

        private void OnProVersion(UserLicense license)
        {
            this._view.UpdateToPro();
        }

        /// <summary>
        /// Builds the view model for the provided view
        /// </summary>
        private void BuildViewModel()
        {
            this._view.CreateViewModel();
            this._view.TranslateViewModel();
        }

        /// <summary>
        /// Updates the view model for the provided view
        /// </summary>
        public async void UpdateViewModel()
        {
            // Reset before awaiting so a language change arriving mid-update waits for this update
            // to finish.
            this._viewModelUpdating.Reset();
            try
            {
                await this._view.UpdateViewModelAsync();
                await this._view.UpdateTranslationAsync();
            }
            finally
            {
                // Set in finally so a failed update cannot leave language refreshes blocked
                // forever.
                this._viewModelUpdating.Set();
            }
        }

        /// <summary>
        /// Callback for selected language changed event
        /// </summary>
        private void OnLanguageSelectedChanged()
        {
            if (this._changeLanguageRequestQueued) return;

            this._changeLanguageRequestQueued = true;
            this._view.TranslateViewModel();
            Task.Run(async () => {
                try
                {
                    // Blocks a pool thread, not the caller, until any running view model update
                    // completes.
                    this._viewModelUpdating.WaitOne();
                    await this._view.UpdateTranslationAsync();
                }
                finally
                {
                    // Cleared even on failure so later language changes are not ignored.
                    this._changeLanguageRequestQueued = false;
                }
            });
        }

        /// <summary>
        /// Callback for selected color scheme changed event
        /// </summary>
        private void OnColorSchemeChanged(int schemeId)
        {
            Task.Run(async () => {
                await this._view.ChangeColorScheme(schemeId);
            });
        }

    }
}
