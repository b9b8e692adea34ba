/*
 * Builds a static Unity container that wires together the updater's services, and serves localized
 * UI strings from JSON resources embedded in the assembly. The first use of ServiceLocator runs
 * its static constructor. That constructor registers every interface mapping, then resolves the
 * repository to pick a language and registers one JSonTranslationsManager as ITranslations. The
 * translations manager loads the English table once as a fallback and reloads the selected
 * language's table whenever LanguageCode is set. Each string property builds its lookup key from
 * its own getter name, so property names must match the Id values in the JSON files.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.BLL.Services;
using SoftwareUpdater.UI.Views;
using System.Reflection;
using System.IO;
using Unity;

namespace SoftwareUpdater.UI.Services
{
	/// <summary>
	/// Static access point to the container: each property resolves again on every read, so whether
	/// callers share an instance depends on how the type was registered below.
	/// </summary>
	public static class ServiceLocator
	{
		/// <summary>
		/// Assigned once in the static constructor and never replaced; every property and
		/// GetInstance read it.
		/// </summary>
		private static IUnityContainer _container;

		public static ISoftwareManager SoftwareManager => _container.Resolve<ISoftwareManager>();

		/// <summary>
		/// ITranslations is registered as an instance in RegisterTranslations, so this returns the
		/// same manager on every read.
		/// </summary>
		public static ITranslations Translations => _container.Resolve<ITranslations>();

		public static ISoftwareUpdatesInstaller SoftwareUpdater => _container.Resolve<ISoftwareUpdatesInstaller>();

		public static ISoftwareUpdaterLogger SoftwareUpdaterLogger => _container.Resolve<ISoftwareUpdaterLogger>();

		public static ISoftwareScanner SoftwareScanner => _container.Resolve<ISoftwareScanner>();

		public static IRepository Repository => _container.Resolve<IRepository>();

		public static IEventDispatcher EventDispatcher => _container.Resolve<IEventDispatcher>();

		public static IToolsInstaller ToolsInstaller => _container.Resolve<IToolsInstaller>();

		public static IViewInitializer ViewInitializer => _container.Resolve<IViewInitializer>();

		public static ILicensing Licensing => _container.Resolve<ILicensing>();

		/// <summary>
		/// Resolves any registered type that lacks a dedicated property, with the same lifetime
		/// rules.
		/// </summary>
		public static T GetInstance<T>() => _container.Resolve<T>();

		/// <summary>
		/// Runs once, before the first access to any ServiceLocator member. The mappings must come
		/// before RegisterTranslations because that method resolves IRepository through this
		/// container.
		/// </summary>
		static ServiceLocator()
		{
			_container = new UnityContainer();

			// ContainerControlledLifetimeManager gives one shared instance per container, created
			// on first resolve.
			_container.RegisterType<ITerminal, Terminal>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<ISoftwareManager, SoftwareManager>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<ISoftwareScanner, SoftwareScanner>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<ISoftwareUpdatesFinder, SoftwareUpdatesFinder>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<IThirdPartySoftwareUpdater, ThirdPartySoftwareUpdater>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<ISoftwareUpdaterLogger, SoftwareUpdaterLogger>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<IRepository, JSonRepository>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			_container.RegisterType<IEventDispatcher, EventDispatcher>(new Unity.Lifetime.ContainerControlledLifetimeManager());
			// ContainerControlledTransientManager builds a new instance on every resolve, while
			// the container keeps track of them for disposal.
			_container.RegisterType<ISoftwareVersionComparer, SoftwareVersionComparer>(new Unity.Lifetime.ContainerControlledTransientManager());
			_container.RegisterType<IAppStoreSoftwareUpdater, AppStoreSoftwareUpdater>(new Unity.Lifetime.ContainerControlledTransientManager());
			_container.RegisterType<IBuiltInSoftwareUpdater, AppleBuiltInSoftwareUpdater>(new Unity.Lifetime.ContainerControlledTransientManager());
			_container.RegisterType<IToolsInstaller, ToolsInstaller>(new Unity.Lifetime.ContainerControlledTransientManager());
			// No lifetime manager is passed, so Unity's default applies and each resolve creates a
			// new ViewInitializer.
			_container.RegisterType<IViewInitializer, ViewInitializer>();
			_container.RegisterType<ILicensing, Licensing>(new Unity.Lifetime.ContainerControlledTransientManager());
			_container.RegisterType<ISoftwareUpdatesInstaller, SoftwareUpdatesInstaller>(new Unity.Lifetime.ContainerControlledLifetimeManager());

			// Called last, so the repository and logger registrations already exist when it
			// resolves them.
			RegisterTranslations();

		}

		private static void RegisterTranslations()
		{

			// Any failure while reading settings or loading the chosen language drops to the
			// English manager, so ITranslations is still registered.
			try
			{
				var repository = _container.Resolve<IRepository>();

				// The system locale is consulted only when no language is stored yet; a saved
				// choice always wins.
				if (repository.AppData.LanguageSelected == null)
				{
					LanguageCode languageCode;

					// Enum.TryParse matches the locale's two-letter code against the enum member
					// names, case-sensitively. For example, "de" maps only if LanguageCode has a
					// de member; a code with no member falls through to English.
					if (Enum.TryParse(Foundation.NSLocale.CurrentLocale.LanguageCode, out languageCode))
					{
						repository.AppData.LanguageSelected = languageCode;
					}
					else
                    {
                        repository.AppData.LanguageSelected = LanguageCode.en;
                    }
                }
                
				// If no embedded resource exists for the chosen language,
				// GetManifestResourceStream returns null, the StreamReader constructor throws, and
				// the catch registers English instead.
				_container.RegisterInstance<ITranslations>(new JSonTranslationsManager(repository.AppData.LanguageSelected.Value));
			}
			catch (Exception exc)
			{
				// The logger resolves from the same container, whose registrations are complete by
				// this point.
				SoftwareUpdaterLogger.Exception(exc);
				// If the English resource fails to load here too, the exception escapes the static
				// constructor, and every later access to ServiceLocator throws
				// TypeInitializationException.
				_container.RegisterInstance<ITranslations>(new JSonTranslationsManager(LanguageCode.en));
			}
		}
	}

	/// <summary>
	/// JSon translations manager.
	/// </summary>
	public class JSonTranslationsManager : ITranslations
	{
		private LanguageCode _languageCode;
		public LanguageCode LanguageCode
		{
			get
			{
				return _languageCode;
			}
			// Every assignment, including the one in the constructor, reloads the string table for
			// the new language from the embedded resources.
			set
			{
				_languageCode = value;
				LoadTranslations(_languageCode);
			}
		}

		/// <summary>
		/// Holds the selected language's strings and is rebuilt on each LanguageCode assignment.
		/// </summary>
		private Dictionary<string, string> _translations = new Dictionary<string, string>();
		/// <summary>
		/// Holds the English strings; it is filled once in the constructor and never cleared, so
		/// lookups always have a fallback.
		/// </summary>
		private Dictionary<string, string> _translationsDefault = new Dictionary<string, string>();

		public JSonTranslationsManager(LanguageCode language)
		{
			// The English table is loaded before the selected language so the fallback exists
			// first; a failure here makes construction throw.
			LoadDefaultTranslations();

			LanguageCode = language;
		}

		private void LoadTranslations(LanguageCode languageCode)
		{
			var assembly = Assembly.GetExecutingAssembly();

			// The enum member name becomes part of the resource name. For example, LanguageCode.de
			// gives "SoftwareUpdater.UI.Resources.Localization.Translations_de.json".
			var resourceNameTranslation = $"SoftwareUpdater.UI.Resources.Localization.Translations_{languageCode}.json";

			using (Stream stream = assembly.GetManifestResourceStream(resourceNameTranslation))
			using (StreamReader reader = new StreamReader(stream))
			{
				var result = JsonConvert.DeserializeObject<LanguageTranslations>(reader.ReadToEnd());
				// The clear happens only after deserialization succeeds, so a missing resource or
				// bad JSON throws before it and leaves the previous table intact.
				_translations.Clear();
				foreach (var item in result.StringTable)
				{
					// Indexer assignment means a duplicate Id keeps the last value rather than
					// throwing.
					_translations[item.Id] = item.Value;
				}
			}
		}

		private void LoadDefaultTranslations()
		{
			var assembly = Assembly.GetExecutingAssembly();

			var resourceNameTranslation = $"SoftwareUpdater.UI.Resources.Localization.Translations_en.json";

			using (Stream stream = assembly.GetManifestResourceStream(resourceNameTranslation))
			using (StreamReader reader = new StreamReader(stream))
			{
				var result = JsonConvert.DeserializeObject<LanguageTranslations>(reader.ReadToEnd());
				foreach (var item in result.StringTable)
				{
					_translationsDefault[item.Id] = item.Value;
				}
			}
		}

		/// <summary>
		/// Looks in the selected language first, then English, then returns a fixed placeholder
		/// string. An id present in neither table therefore shows "&lt;NoTranslation&gt;" rather
		/// than failing.
		/// </summary>
		private string GetTranslation(string id)
		{
			if (_translations.ContainsKey(id))
			{
				return _translations[id];
			}

			if (_translationsDefault.ContainsKey(id))
			{
				return _translationsDefault[id];
			}

			return "<NoTranslation>";
		}

		/// <summary>
		/// Inside a getter, MethodBase.GetCurrentMethod().Name is "get_About". Substring(4) removes
		/// "get_", so the key is exactly the property name, "About".
		/// </summary>
		public string About => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string All => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string ApplicationTypeAppStore => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));

		public string ApplicationTypeAppleBuiltIn => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));

		public string ApplicationTypeThirdParty => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Continue => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string CurrentVersion => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Days => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Downloading => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Drivers => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string ErrorOccurred => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Feedback => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string History => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstalledVersion => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		/// <summary>
		/// The key is the property name spelled exactly as written, so the JSON Id must match it
		/// character for character.
		/// </summary>
		public string InstallionError => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstallionPhraseCheckingConfiguration => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstallionPhraseRequestPassword => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstallionPhraseCommandLineTools => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstallionPhraseComponents => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstallionPhraseConfigurationInProgress => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string InstallionPhraseCompleting => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Installed => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Installing => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string LastScanPerformedHours => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string LastScanPerformedMinutes => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string LastScanPerformedSeconds => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Loading => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string MySoftware => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string MonitoredSoftware => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string NewVersion => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string LastVersion => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Product => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Publisher => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Recommended => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Register => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string RestartRequired => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string RunningInstaller => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string RunInstallerRequired => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Scan => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string ScanningSoftware => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Search => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string SelectLanguage => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Settings => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Software => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string SoftwareStatusOutdated => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string SoftwareStatusUpToDate => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Today => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Update => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string UpdateFailed => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Updates => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Updated => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Updating => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string UpdateAll => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string UpdateAvailable => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string UpToDate => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Version => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Yesterday => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string UserPassword => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string UserPasswordError => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string VersionUpdated => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string Website => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		/// <summary>
		/// A new string needs only a property in this same form plus a matching Id in the JSON
		/// files; a key missing from both tables shows the placeholder.
		/// </summary>
		public string GetPro => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string LightScheme => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string DarkScheme => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
		public string ColorScheme => GetTranslation(MethodBase.GetCurrentMethod().Name.Substring(4));
	}

	/// <summary>
	/// Shape that Json.NET fills from each translation file; only StringTable is read by the
	/// manager above.
	/// </summary>
	public class LanguageTranslations
	{
		public string Lng { get; set; }

		public string Category { get; set; }

		public TranslationItems[] StringTable { get; set; }
    }

	/// <summary>
	/// One entry of a string table; Id is the lookup key matched against property names, and Value
	/// is the text shown.
	/// </summary>
	public class TranslationItems
	{
		public string Id { get; set; }
		public string Value { get; set; }
    }
}
