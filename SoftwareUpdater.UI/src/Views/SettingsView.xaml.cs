/*
 * Provides the settings panel, where the user picks the interface language and the color scheme.
 * The constructor passes the view and the dispatcher to the view initializer and then binds
 * _viewModel. CreateViewModel builds the language and scheme lists with the current choice moved
 * to the top and colored blue, subscribes to the dispatcher's color-scheme event and applies the
 * colors. Picker changes do not touch the view model directly: a language change updates the
 * translations and notifies the dispatcher, a scheme change only notifies it, and color updates
 * reach the view model through the subscribed handler or ChangeColorScheme.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using System.Threading.Tasks;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models;

namespace SoftwareUpdater.UI.Views
{
	public partial class SettingsView : StackLayout, IView
	{
		private readonly IViewInitializer _viewInitializer;
		private ITranslations _translations;
		private IEventDispatcher _eventsDispatcher;
		/// <summary>
		/// Assigned only in CreateViewModel; it stays null until that method runs.
		/// </summary>
		private SettingsViewModel _viewModel;
        private readonly IRepository _repository;
        #region Init

        public SettingsView() : this(
			ServiceLocator.ViewInitializer,
			ServiceLocator.Translations,
			ServiceLocator.EventDispatcher,
            ServiceLocator.Repository)
		{
		}

		public SettingsView(
			IViewInitializer viewInitializer,
			ITranslations translations,
			IEventDispatcher eventDispatcher,
			IRepository repository
			)
		{
			InitializeComponent();
			_viewInitializer = viewInitializer;
			_translations = translations;
			_eventsDispatcher = eventDispatcher;
			_repository = repository;
			_viewInitializer.InitView(this, _eventsDispatcher);
			// Binds whatever _viewModel holds once InitView has returned; it is null unless
			// CreateViewModel has already run.
			BindingContext = _viewModel;
		}

		public void CreateViewModel()
		{
			List<SupportedLanguage> supportedLanguages = GetSupportedLanguages();
			List<ColorScheme> supportedColorSchemes = GetSupportedColorSchemes();

			if (_repository.AppData == null || _repository.AppData.ColorSchemeSelected == null)
			{
				_repository.AppData.ColorSchemeSelected = 1;
			}

            // Falls back to EnglishUS when no language has been saved.
            LanguageCode langCode = LanguageCode.EnglishUS;
            if(_repository.AppData != null && _repository.AppData.LanguageSelected !=null)
            {
                langCode = _repository.AppData.LanguageSelected.Value;
            }

            // The saved language is moved to the front, so the picker lists it first. For example,
            // a saved ItalianItaly turns the list into Italian, German, English, Spanish and so
            // on. If no entry matches, Find yields null, Remove changes nothing and null is
            // inserted at the front.
            SupportedLanguage sl = supportedLanguages.Find(lng => lng.LanguageCode == langCode);

			supportedLanguages.Remove(sl);
			supportedLanguages.Insert(0, sl);

            // Falls back to scheme id 1, the dark entry, when no scheme has been saved.
            int schemeIndex = 1;
            if (_repository.AppData != null && _repository.AppData.ColorSchemeSelected.HasValue)
            {
                schemeIndex = _repository.AppData.ColorSchemeSelected.Value;
            }

            ColorScheme selectedScheme = supportedColorSchemes.Find(scheme => scheme.SchemeId == schemeIndex);
			supportedColorSchemes.Remove(selectedScheme);
			supportedColorSchemes.Insert(0, selectedScheme);

			_viewModel = new SettingsViewModel
			{
				SoftwareUpdaterVersion = "2.0.0",
				SupportedLanguages = supportedLanguages,
                ColorSchemas = supportedColorSchemes
			};

			// Each call to CreateViewModel adds one more handler to the dispatcher event.
			_eventsDispatcher.OnColorSchemeChanged += _eventsDispatcher_OnColorSchemeChanged;
			if (_repository?.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
			{
				_viewModel.SetProColors();
			}
			else
			{
				_viewModel.SetFreeColors();
			}
		}

		/// <summary>
		/// Uses the same rule as CreateViewModel: only the Pro scheme id gets the Pro colors, and
		/// every other id gets the free colors.
		/// </summary>
		private void _eventsDispatcher_OnColorSchemeChanged(int schemeId)
		{
			if (schemeId == (int)ColorSchemeSelected.ProColorScheme)
			{
				_viewModel.SetProColors();
			}
			else
			{
				_viewModel.SetFreeColors();
			}
		}

        public Task UpdateViewModelAsync()
        {
            return Task.CompletedTask;
        }
		
		public void TranslateViewModel()
		{
			// Does nothing until CreateViewModel has created the view model.
			if (_viewModel != null)
			{
				_viewModel.AboutText = _translations.About;
				_viewModel.ProductText = _translations.Product;
				_viewModel.VersionText = _translations.Version;
				_viewModel.PublisherText = _translations.Publisher;
				_viewModel.WebSiteText = _translations.Website;
				_viewModel.SelectLanguageText = _translations.SelectLanguage;
				_viewModel.SettingsText = _translations.Settings;
								_viewModel.ColorSchemeText = _translations.ColorScheme;
			}
		}

        public Task UpdateTranslationAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the publisher's web site in the device browser.
        /// </summary>
        private void ShowDalrotiaHomePage(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("http://www.dalrotia.com"));
		}

		private void OnLanguageChanged(object sender, EventArgs e)
		{
			SupportedLanguage sl = (sender as Picker).SelectedItem as SupportedLanguage;
			// The translations language is set first, so the dispatcher is notified with the value
			// that the translations now hold.
			_translations.LanguageCode = sl.LanguageCode;
			_eventsDispatcher.NotifyLanguageChanged(_translations.LanguageCode);
		}

		private void OnColorSchemeChanged(object sender, EventArgs e)
		{
			ColorScheme cs = (sender as Picker).SelectedItem as ColorScheme;
			// Only notifies the dispatcher; the colors change when the dispatcher raises
			// OnColorSchemeChanged.
			_eventsDispatcher.NotifyColorSchemeChanged(cs.SchemeId);
		}

		/// <summary>
		/// Both schemes start gray, and the saved scheme id is recolored blue. If AppData is null,
		/// the comparison is false and no scheme is highlighted.
		/// </summary>
		private List<ColorScheme> GetSupportedColorSchemes()
		{
			List<ColorScheme> schemes = new List<ColorScheme>();
			schemes.Add(new ColorScheme { SchemeDescription = _translations.LightScheme, SchemeId = 0, SchemeColor = Color.FromHex("#B3BDC1")});
			schemes.Add(new ColorScheme { SchemeDescription = _translations.DarkScheme, SchemeId = 1, SchemeColor = Color.FromHex("#B3BDC1")});

			schemes.ForEach(sl =>
			{
				if (sl.SchemeId == _repository.AppData?.ColorSchemeSelected)
				{
					sl.SchemeColor = Color.Blue;
				}
			});

			return schemes;
		}
		/// <summary>
		/// The language highlighted in blue is the one the translations currently use, not the one
		/// saved in the repository.
		/// </summary>
		private List<SupportedLanguage> GetSupportedLanguages()
		{
			Color color = Color.FromHex("#B3BDC1");
			List<SupportedLanguage> sls = new List<SupportedLanguage>();

			sls.Add(new SupportedLanguage { LanguageDescription = "Deutsch (Deutschland)", LanguageCode = LanguageCode.GermanGermany, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "English (United States)", LanguageCode = LanguageCode.EnglishUS, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Italiano (Italia)", LanguageCode = LanguageCode.ItalianItaly, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Español (España)", LanguageCode = LanguageCode.SpanishSpain, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Français (France)", LanguageCode = LanguageCode.FrenchFrance, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Bahasa Indonesia", LanguageCode = LanguageCode.Indonesian, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "日本語 (日本)", LanguageCode = LanguageCode.Japanese, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Nederlands (Nederland)", LanguageCode = LanguageCode.Dutch, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Polski (Polska)", LanguageCode = LanguageCode.Polish, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Português (Brasil)", LanguageCode = LanguageCode.PortugueseBrazil, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Русский (Россия)", LanguageCode = LanguageCode.Russian, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "Türkçe (Türkiye)", LanguageCode = LanguageCode.Turkish, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "繁體中文 (中國臺灣)", LanguageCode = LanguageCode.ChineseTraditional, LanguageColor = color });
			sls.Add(new SupportedLanguage { LanguageDescription = "简体中文 (中国)", LanguageCode = LanguageCode.ChineseSimplified, LanguageColor = color });

			sls.ForEach(sl =>
											  {
												  if (sl.LanguageCode == _translations.LanguageCode)
												  {
													  sl.LanguageColor=Color.Blue;
												  }
											  });
			return sls;
		}
		#endregion
		public Task UpdateToPro()
		{
			return Task.CompletedTask;
		}
		/// <summary>
		/// Applies the colors on a thread-pool task using the same Pro/free rule as the event
		/// handler.
		/// </summary>
		public Task ChangeColorScheme(int colorScheme)
		{
			return Task.Run(()=>
			{
				if (colorScheme == (int)ColorSchemeSelected.ProColorScheme)
				{
					_viewModel.SetProColors();
				}
				else
				{
					_viewModel.SetFreeColors();
				}
			});
		}
	}
}
