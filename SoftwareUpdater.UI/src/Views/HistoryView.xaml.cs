/*
 * Shows the history of software updates as a list, newest first. On load, the stored history is
 * read from the repository, turned into item view models and bound. Later, each software-updated
 * event from the dispatcher adds one entry to the displayed list and to the cached stored list,
 * then writes the whole list back. The IView methods build, translate and fill a single view
 * model, and the event handler and ChangeColorScheme work on that same view model, so `_viewModel`
 * must exist before any of them runs.
 */
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SoftwareUpdater.UI.Views
{
    public partial class HistoryView : StackLayout, IView
    {
        private readonly IViewInitializer _viewInitializer;
        private readonly ISoftwareUpdaterLogger _logger;
        private readonly ITranslations _translations;
        private readonly IRepository _repository;
        private readonly IEventDispatcher _eventsDispatcher;
        private HistoryViewModel _viewModel;
        /// <summary>
        /// These are the entities as stored, kept newest first alongside the displayed items. The
        /// field is null until the repository is read or the first update event creates it.
        /// </summary>
        private List<SoftwareUpdated> _softwareUpdatedList;

        /// <summary>
        /// This constructor takes no arguments and gets every service from ServiceLocator, then
        /// passes them to the main constructor.
        /// </summary>
        public HistoryView() :
            this(ServiceLocator.ViewInitializer, ServiceLocator.SoftwareUpdaterLogger,
                ServiceLocator.Translations, ServiceLocator.Repository, ServiceLocator.EventDispatcher)
        {
            
        }

        public HistoryView(IViewInitializer viewInitializer, ISoftwareUpdaterLogger logger,
            ITranslations translations, IRepository repository, IEventDispatcher eventsDispatcher)
        {
            InitializeComponent();
            _viewInitializer = viewInitializer;
            _logger = logger;
            _translations = translations;
            _repository = repository;
            _eventsDispatcher = eventsDispatcher;
            // Setting SelectedItem to -1 after a tap means rows never stay highlighted, so the
            // list acts as display only.
            updatedSoftwareList.SelectedItem = -1;
            updatedSoftwareList.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                if (e.Item == null) return;
                if (sender is ListView lv) lv.SelectedItem = -1;
            };
            eventsDispatcher.OnSoftwareUpdated += EventsDispatcher_OnSoftwareUpdated;
            _viewInitializer.InitView(this, _eventsDispatcher);
            // InitView is expected to create _viewModel through CreateViewModel; the
            // BindingContext assignment depends on it having run first.
            BindingContext = _viewModel;
        }

        #region IView
        public void CreateViewModel()
        {
            _viewModel = new HistoryViewModel
            {
                ShowErrorOccurred = false,
            };
            // When AppData is null, the `?.` comparison is false, so the free colours are used.
            if (_repository.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
            {
                _viewModel.SetProColors();
            }
            else
            {
                _viewModel.SetFreeColors();
            }
            // Null AppData and false are both treated as not pro.
            if (_repository.AppData?.IsProVersion ?? false)
            {
                UpdateToPro();
            }
        }

        public void TranslateViewModel()
        {
            // If the view model has not been created yet, nothing is translated.
            if (_viewModel != null)
            {
                _viewModel.ErrorOccurredText = _translations.ErrorOccurred;
            }
        }

        public Task UpdateViewModelAsync()
        {
            // The stored history is read on a worker thread. The bound property gets a new
            // collection instead of having the old one changed.
            return Task.Run(() =>
            {
                _viewModel.UpdatedSoftwareList = GetUpdatedSoftwareList();
            });
        }

        public Task UpdateTranslationAsync()
        {
            return Task.Run(() =>
            {
                // Items loaded from storage get their AppTypeText and VersionText only here.
                // Entries added by update events are translated when they arrive instead.
                foreach (var swu in _viewModel.UpdatedSoftwareList)
                {
                    TranslateSoftwareUpdatedViewModel(swu);
                }
            });
        }
        #endregion IView

        private void TranslateSoftwareUpdatedViewModel(HistoryItemViewModel swu)
        {
            // A type other than the three listed leaves AppTypeText as it was. The third-party
            // label is a fixed English string, not a translation.
            switch (swu.SoftwareType)
            {
                case SoftwareType.AppStore:
                    swu.AppTypeText = _translations.ApplicationTypeAppStore + "      ";
                    break;
                case SoftwareType.BuiltIn:
                    swu.AppTypeText = _translations.ApplicationTypeAppleBuiltIn;
                    break;
                case SoftwareType.ThirdParty:
                    swu.AppTypeText = "Third-party";
                    break;
            }
            swu.VersionText = BuildSoftwareDescription(swu.Version, swu.NewVersion);
        }

        /// <summary>
        /// The software argument is dereferenced without a null check. This handler also assumes
        /// UpdateViewModelAsync has already filled UpdatedSoftwareList.
        /// </summary>
        private void EventsDispatcher_OnSoftwareUpdated(Software software)
        {
            // An update can arrive before any history has been loaded. A later call to
            // GetUpdatedSoftwareList replaces this list with the one read from storage.
            if(_softwareUpdatedList == null)
            {
                _softwareUpdatedList = new List<SoftwareUpdated>();
            }
            // The update time is the local time at which the event is handled, and this is what
            // ConvertUpdateDate formats.
            SoftwareUpdated swu = new SoftwareUpdated
            {
                Name = software.Name,
                Version = software.Version,
                NewVersion = software.NewVersion,
                LogoUrl = software.LogoUrl,
                SoftwareType = software.SoftwareType,
                UpdateDate = DateTime.Now
            };

            var viewModel = ConvertSoftwareUpdatedToViewModel(swu);
            TranslateSoftwareUpdatedViewModel(viewModel);
            // The newest update is inserted at index 0 so the on-screen history and the stored
            // history both stay newest first.
            _viewModel.UpdatedSoftwareList.Insert(0,viewModel);

            // History is marked as enabled on every update event, not only the first one.
            _eventsDispatcher.NotifyHistoryEnabled();
            _softwareUpdatedList.Insert(0, swu);
            // Storing is started without waiting for it, and the whole list is written each time,
            // not just the new entry.
            _repository.StoreSoftwareUpdatedHistoryAsync(_softwareUpdatedList);
        }
        private ObservableCollection<HistoryItemViewModel> GetUpdatedSoftwareList()
        {
            ObservableCollection<HistoryItemViewModel> updatedSoftwareList = new ObservableCollection<HistoryItemViewModel>();
            // This caches the stored list so that later updates are added to it. When nothing is
            // stored, the history stays disabled until the first update event.
            _softwareUpdatedList = _repository.GetSoftwareUpdatedHistory();
            // A stored list that is not null but empty still enables history and produces an empty
            // collection.
            if (_softwareUpdatedList != null)
            {
                foreach (var swUpdated in _softwareUpdatedList)
                {
                    // Items are only converted here and have no translated texts until
                    // UpdateTranslationAsync runs.
                    updatedSoftwareList.Add(ConvertSoftwareUpdatedToViewModel(swUpdated));
                }

                _eventsDispatcher.NotifyHistoryEnabled();
            }

            return updatedSoftwareList;
        }

        private HistoryItemViewModel ConvertSoftwareUpdatedToViewModel(SoftwareUpdated swu)
        {
            // A type other than the three listed leaves the icon as an empty string.
            string appTypeIcon = string.Empty;
            switch (swu.SoftwareType)
            {
                case SoftwareType.AppStore:
                    appTypeIcon = "AppStoreIcon.png";
                    break;
                case SoftwareType.BuiltIn:
                    appTypeIcon = "AppleInc.png";
                    break;
                case SoftwareType.ThirdParty:
                    appTypeIcon = "ThirdPartyApp.png";
                    break;
            }
            HistoryItemViewModel viewModel = new HistoryItemViewModel
            {
                Name = swu.Name,
                Version = swu.Version,
                NewVersion = swu.NewVersion,
                SoftwareType = swu.SoftwareType,
                LogoUrl = swu.LogoUrl,
                AppTypeIcon = appTypeIcon,
                UpdateDateText = ConvertUpdateDate(swu.UpdateDate)
            };
            // Each item takes its colours from the scheme saved in the repository. Items created
            // after a ChangeColorScheme call therefore follow the repository value, not the
            // argument passed to that call.
            if (_repository.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
            {
                viewModel.SetProColors();
            }
            else
            {
                viewModel.SetFreeColors();
            }
            if (_repository.AppData?.IsProVersion ?? false)
            {
                UpdateToPro();
            }
            return viewModel;
        }
        /// <summary>
        /// For example, an update at 2:07 pm on 5 March gives "05/03/2024 14:07" in that year.
        /// </summary>
        private string ConvertUpdateDate(DateTime updateDate)
        {
            // The time is local and uses a fixed day-first format, for example 05/03/2024 14:07,
            // whatever the user's locale.
            return updateDate.ToString("dd/MM/yyyy HH:mm");
        }
        private string BuildSoftwareDescription(string version, string newVersion)
        {
            // If there is no previous version, only the label is shown, with no arrow or new
            // version. For example, "1.2" to "1.3" gives "<label>: 1.2 -> 1.3".
            if (!String.IsNullOrEmpty(version))
            {
                return String.Format("{0}: {1} -> {2}", _translations.VersionUpdated, version, newVersion);
            }

            return String.Format("{0}", _translations.VersionUpdated);
        }

        /// <summary>
        /// This returns an already completed task and changes nothing in this view.
        /// </summary>
        public Task UpdateToPro()
        {
            return Task.CompletedTask;
        }

        public Task ChangeColorScheme(int colorScheme)
        {
            // Any value other than the pro scheme value gives the free colours.
            return Task.Run(() =>
            {
                if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                {
                    _viewModel.SetProColors();
                }
                else
                {
                    _viewModel.SetFreeColors();
                }

                // The collection is rebuilt so the bound list is replaced and the view refreshes
                // with the recoloured items.
                ObservableCollection<HistoryItemViewModel> updatedSoftwareList = new ObservableCollection<HistoryItemViewModel>();
                // The items are the same instances as before; only their colours change, and they
                // are added to the new collection in their existing order.
                foreach (var sw in _viewModel.UpdatedSoftwareList)
                {
                    if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
                    {
                        sw.SetProColors();
                    }
                    else
                    {
                        sw.SetFreeColors();
                    }
                    updatedSoftwareList.Add(sw);
                }
                _viewModel.UpdatedSoftwareList = updatedSoftwareList;
            });
        }
    }
}
