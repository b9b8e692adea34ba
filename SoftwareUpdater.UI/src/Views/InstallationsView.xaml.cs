/*
 * Runs the first-run setup screen, which checks for the command line tools, brew and mas and
 * installs the missing ones before the main UI is enabled. The constructor builds a colored,
 * translated view model and binds it. It then starts a background task that reads command-line
 * flags, asks the tools installer which tools are present and, when brew or mas is missing, runs
 * the install steps. Those steps run on the worker thread and block on an AutoResetEvent that the
 * confirm-button handler sets, so the password prompt can wait for the user while the UI thread
 * stays free. Success stamps CommandLineToolsCheck and raises the completion event through the
 * dispatcher. Failure, or any exception, hides the main body and shows the error text.
 */
using SoftwareUpdater.BLL.Telemetry;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SoftwareUpdater.UI.Views
{
	public partial class InstallationsView : StackLayout
{
		private readonly IEventDispatcher _eventsDispatcher;
		private readonly ISoftwareUpdaterLogger _logger;
		private readonly IRepository _repository;
		private readonly IToolsInstaller _toolsInstaller;
		private readonly ITranslations _translations;
		/// <summary>
		/// Bound as BindingContext and written from the background install task as well as from the
		/// UI thread.
		/// </summary>
		private InstallationsViewModel _viewModel;

		/// <summary>
		/// Parameterless constructor used by XAML; it takes every dependency from ServiceLocator.
		/// </summary>
		public InstallationsView() : this(
			ServiceLocator.EventDispatcher,
			ServiceLocator.SoftwareUpdaterLogger,
			ServiceLocator.Repository,
			ServiceLocator.ToolsInstaller,
			ServiceLocator.Translations)
		{
		}

		/// <summary>
		/// Set by OnInstallButtonClicked and waited on by WaitPasswordInserted. Because it is
		/// auto-reset, each wait consumes one signal, and several clicks made before a wait
		/// collapse into a single signal.
		/// </summary>
		private AutoResetEvent _buttonInstallClicked = new AutoResetEvent(false);

		public InstallationsView(
			IEventDispatcher eventDispatcher,
			ISoftwareUpdaterLogger logger,
			IRepository repository,
			IToolsInstaller toolsInstaller,
			ITranslations translations)
		{
			// The view model is created and bound before the tools check starts, because the
			// background task writes its properties from its first step.
			InitializeComponent();
			_eventsDispatcher = eventDispatcher;
			_logger = logger;
			_repository = repository;
			_toolsInstaller = toolsInstaller;
			_translations = translations;
			CreateViewModel();
			BindingContext = _viewModel;
			TryToInstallRequiredTools();
		}

		private void CreateViewModel()
		{
			_viewModel = new InstallationsViewModel
			{
				IsMainBodyVisible = true,
				IsActivityIndicatorEnabled = true,
				IsProgressBarEnabled = false,
				IsConfirmButtonVisible = false
			};

			// If the repository or AppData is null, the lifted comparison with the int is false,
			// so the free colors are used.
			if (_repository?.AppData?.ColorSchemeSelected == (int)ColorSchemeSelected.ProColorScheme)
			{
				_viewModel.SetProColors();
			}
			else
			{
				_viewModel.SetFreeColors();
			}

			TranslateViewModel();
		}

		private void TranslateViewModel()
		{
			if (_viewModel != null)
			{
				_viewModel.MessageText = _translations.Loading;
				_viewModel.ConfirmButtonText = _translations.Continue;
				_viewModel.UserPasswordText = _translations.UserPassword;
				_viewModel.UserPasswordErrorText = _translations.UserPasswordError;
				_viewModel.ErrorOccurredText = _translations.InstallionError;
			}
		}

		private void TryToInstallRequiredTools()
		{
			// A stored earlier check unlocks the main UI at once. The background check below still
			// runs in every case, so the completion event can be raised a second time.
			if (_repository.AppData.CommandLineToolsCheck != null)
			{
				_logger.Info("Required Tools were installed. Enabling Main UI.");
                _viewModel.IsActivityIndicatorEnabled  = false;
				_eventsDispatcher.NotifyCommandLineToolsInstallationCompleted();
			}
			// The returned task is not awaited, so the constructor returns straight away; the task
			// catches its own exceptions.
			TryToInstallRequiredToolsAsync();
		}

		private Task TryToInstallRequiredToolsAsync()
		{
			return Task.Run(() =>
			{
                try
                {
                    bool isBrewInstalled = false;
                    bool isMasInstalled = false;
                    bool isCommandLineToolsInstalled = true;
                    bool isElevated = false;

                    // Each recognised flag marks a tool as already present; "-elevated" also skips
                    // the installer queries below.
                    foreach (string arg in Environment.GetCommandLineArgs())
                    {
                        isElevated |= arg == "-elevated";
                        isBrewInstalled |= arg == "-brewed";
                        isMasInstalled |= arg == "-mased";
                        isCommandLineToolsInstalled |= arg == "-cmd";
                        _logger.Debug("Arg: " + arg);
                    }

                    _logger.Debug("Is Elevated: " + isElevated + " IsBrewInstalled: " + isBrewInstalled + " IsMasInstalled: " + isMasInstalled + " IsCommandLineToolsInstalled" + isCommandLineToolsInstalled);

                    // An elevated run relies on the flags alone and never asks the installer.
                    if (!isElevated)
                    {
                        if (!isBrewInstalled)
                        {
                            isBrewInstalled = _toolsInstaller.IsBrewInstalled();
                        }

                        if (!isMasInstalled)
                        {
                            isMasInstalled = _toolsInstaller.IsMasInstalled();
                        }

                        if (!isCommandLineToolsInstalled)
                        {
                            isCommandLineToolsInstalled = _toolsInstaller.IsCommandLineToolsInstalled();
                        }
                    }

                    // One session id groups all the log lines written by this check.
                    string logSession = _logger.GetNextSessionId();

                    _logger.Info(logSession, $"Required Tools check: CommandLineTools = {isCommandLineToolsInstalled} AppManager = {isBrewInstalled}, AppStoreManager = {isMasInstalled}");

                    // Only a missing brew or mas enters the install path; a missing command line
                    // tools package on its own does not.
                    if (!isBrewInstalled || !isMasInstalled)
                    {
						MixPanelEventTracker.Instance.TrackEvent("Swu Installer Start", new Dictionary<string, string> { { "App", "Swu Mac" }, { "State", "Active" }, { "Command", "Install" } });
						isElevated = true;
						if (isElevated)
						{
							_logger.Info(logSession, Environment.CommandLine);
							_logger.Info(logSession, Environment.UserName);
							_viewModel.IsActivityIndicatorEnabled = false;
							_viewModel.MessageText = _translations.InstallionPhraseCheckingConfiguration;
							if (InstallRequiredTools(logSession, isCommandLineToolsInstalled, isBrewInstalled, isMasInstalled))
							{
								_repository.AppData.CommandLineToolsCheck = DateTime.Now;
								_eventsDispatcher.NotifyCommandLineToolsInstallationCompleted();
							}
							else
							{
								_logger.Error(logSession, "Not all the required tools could be installed. Software Updater cannot run!");
								_viewModel.IsMainBodyVisible = false;
								_viewModel.ShowErrorOccurred = true;
							}

							// Elevation is dropped after the install attempt, whether it succeeded
							// or not.
							_toolsInstaller.DisableElevation();
						}
					}
                    else
                    {
                        // Both tools are present, so the check is stamped and the main UI unlocked
                        // without installing anything.
                        _repository.AppData.CommandLineToolsCheck = DateTime.Now;
                        _eventsDispatcher.NotifyCommandLineToolsInstallationCompleted();
                    }

                    // Runs after both branches, but not after an exception.
                    _toolsInstaller.ForceBrewCask(logSession);
                }
                catch (Exception ex)
                {
                    // Any exception is logged, elevation is dropped, and the error view replaces
                    // the main body.
                    _logger.Exception(ex);
                    _toolsInstaller.DisableElevation();
                    _viewModel.IsMainBodyVisible = false;
                    _viewModel.ShowErrorOccurred = true;
                }
			});
		}

		private void RemoveBrewRemindings()
        {
        }

        /// <summary>
        /// Runs the steps in a fixed order: password prompt, then the command line tools or a
        /// progress animation, then brew, then mas with one retry. The result comes from fresh
        /// installer queries at the end, not from the individual steps. It returns true only if
        /// every tool reports as present, and it clears both busy indicators before returning.
        /// </summary>
        private bool InstallRequiredTools(string logSession, bool isCommandLineToolsInstalled, bool isBrewInstalled, bool isMasInstalled)
		{
			// InputAndValidateUserPassword shows the password fields and waits until the password
			// is typed and confirmed.
			if (_toolsInstaller.IsUserPasswordRequired())
			{
				InputAndValidateUserPassword();
			}

			if (!isCommandLineToolsInstalled)
			{
				InstallCommandLineTools();
			}
			else
			{
				// When the command line tools are already present, a 60-second progress animation
				// is shown instead.
				StartProgressBarAsync(60);
			}

			if (!isBrewInstalled)
			{
				_logger.Debug("Brew not installed, installing");
                InstallBrew(isBrewInstalled);
			}

			if (!isMasInstalled)
			{
				InstallMas();
				// Queried again after the install so that a failed mas install can trigger one
				// more brew and mas attempt.
				isMasInstalled = _toolsInstaller.IsMasInstalled();

				if (!isMasInstalled & isBrewInstalled)
				{
					_logger.Error(logSession, "AppStoreManager installation failed. Trying to reinstall AppStoreManager first...");
                    InstallBrew(isBrewInstalled);
					InstallMas();
				}
			}

			// Double-check completion status
			isCommandLineToolsInstalled = true;
			// Brew and mas are checked again, so the outcome reflects their real state after all
			// the attempts.
			isBrewInstalled = _toolsInstaller.IsBrewInstalled();
			isMasInstalled = _toolsInstaller.IsMasInstalled();
			bool isCompleted = isCommandLineToolsInstalled && isBrewInstalled && isMasInstalled;

			if (!isCompleted)
			{
				_logger.Error(logSession, $"Not all the required tools could be installed. CommandLineTools = {isCommandLineToolsInstalled} AppManager = {isBrewInstalled}, AppStoreManager = {isMasInstalled}");
			}
			else
			{
				_logger.Info(logSession, "All the required tools were installed");
				MixPanelEventTracker.Instance.TrackEvent("Swu Installer End", new Dictionary<string, string> { { "App", "Swu Mac" }, { "State", "Active" }, { "Command", "Install" }, { "Type", "BETA" } });
			}

			// Setting this to false also ends the StartProgressBarAsync loop at its next check.
			_viewModel.IsProgressBarEnabled = false;
			_viewModel.IsActivityIndicatorEnabled = false;

			return isCompleted;
		}

		/// <summary>
		/// Animates progress in 100 steps of 0.01 across the given time. For example, 60 seconds
		/// gives 60000 / 100 = 600 ms per step. Once progress reaches 1.0 it drops back to 0.95 and
		/// climbs again in about five steps, until the flag is cleared.
		/// </summary>
		private void StartProgressBarAsync(int seconds)
		{
			// Set before the task starts, so steps that end first clear it for good.
			_viewModel.IsProgressBarEnabled = true;
			Task.Run(() =>
			{
				int cycles = 100;
				int cycleSleep = (seconds * 1000) / cycles;
                // The loop runs until some other code sets IsProgressBarEnabled to false.
                while (_viewModel.IsProgressBarEnabled)
				{
					if (_viewModel.ProgressBarProgress < 1.0)
					{
						_viewModel.ProgressBarProgress += 0.01;
					}
					else
					{
						// It gets looped
						_viewModel.ProgressBarProgress = 0.95;
					}
					Thread.Sleep(cycleSleep);
				}
			});
		}
	    
		/// <summary>
		/// Each call takes a new session id, so a retried mas install is logged as a separate
		/// session.
		/// </summary>
		private void InstallMas()
		{
            string sessionId = _logger.GetNextSessionId();
            _logger.Info(sessionId, "Installing AppStoreManager...");
            _viewModel.MessageText = _translations.InstallionPhraseCompleting;
			_toolsInstaller.InstallMas(sessionId);
		}

        private void InstallBrew(bool isBrewInstalled)
        {
            string sessionId = _logger.GetNextSessionId();
            _logger.Info(sessionId, "Installing AppManager...");
            _viewModel.MessageText = _translations.InstallionPhraseComponents;
            _toolsInstaller.InstallBrew(sessionId,isBrewInstalled);
        }

		/// <summary>
		/// Blocks the worker thread until the user confirms with a non-empty password, then hides
		/// the password fields and clears the error flag.
		/// </summary>
		private void InputAndValidateUserPassword()
		{
			_viewModel.IsConfirmButtonVisible = true;
			_viewModel.MessageText = _translations.InstallionPhraseRequestPassword;
			_viewModel.IsUserPasswordVisible = true;
			WaitPasswordInserted();

			_viewModel.ShowPasswordError = false;
			_viewModel.IsUserPasswordVisible = false;
			_viewModel.IsConfirmButtonVisible = false;
		}
		
		/// <summary>
		/// Runs on the UI thread and only signals the waiting worker; it never checks the password
		/// itself.
		/// </summary>
		private void OnInstallButtonClicked(object sender, EventArgs e)
		{
			_buttonInstallClicked.Set();
		}

		/// <summary>
		/// Starts the command line tools install, polls the installer every 5 seconds until it
		/// reports them as present, then waits another 60 seconds. There is no time limit, so
		/// polling continues for as long as the tools are not reported.
		/// </summary>
		private void InstallCommandLineTools()
		{
			_viewModel.MessageText = _translations.InstallionPhraseCommandLineTools;
			_viewModel.IsConfirmButtonVisible = true;
			_logger.Info("Installing command line tools...");
			_toolsInstaller.InstallCommandLineTools();
			_viewModel.IsConfirmButtonVisible = false;
			_viewModel.IsActivityIndicatorEnabled = true;
			_viewModel.MessageText = _translations.InstallionPhraseComponents;

			bool isCommandLineToolsInstalled = _toolsInstaller.IsCommandLineToolsInstalled();
			while (!isCommandLineToolsInstalled)
			{
				Thread.Sleep(5000);
				isCommandLineToolsInstalled = _toolsInstaller.IsCommandLineToolsInstalled();
			}

			Thread.Sleep(60000);
		}

		private void WaitPasswordInserted()
		{
			// When continue button is cliked, _passwordText is not null or empty
			_buttonInstallClicked.WaitOne();
			// The first click ends the first wait; any click made while PasswordText is null or
			// empty is ignored, and the loop waits for the next one.
			while (string.IsNullOrEmpty(_viewModel.PasswordText))
			{
				_buttonInstallClicked.WaitOne();
			}
		}

	}
}
