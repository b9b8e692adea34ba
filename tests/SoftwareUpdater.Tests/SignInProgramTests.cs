/*
 * Runs sign-in, Pro purchase and telemetry jobs in the started program: each test passes a
 * SignInJobs method name to Fresh.Run while a Backend lives for the test. A job clicks a menu
 * button, takes the URL the program opened, visits it through Backend.Visit with a first_name
 * added, and then watches the menu, the view models, AppData.json or the log for the result.
 * WrongSecretProgramTests creates its Backend with a different secret, so registration is
 * rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SoftwareUpdater.UI.Services;
using SoftwareUpdater.UI.ViewModels;
using SoftwareUpdater.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// Register, Get Pro and telemetry from the program's own start, against the backend
    /// stand-in.
    /// </summary>
    public class SignInProgramTests : IDisposable
    {
        private readonly Backend _backend = new Backend();

        public void Dispose() => _backend.Dispose();

        [Fact] public void RegisterOpensTheLoginPageAndShowsTheSignedInName() => Fresh.Run<SignInJobs>(nameof(RegisterOpensTheLoginPageAndShowsTheSignedInName));
        [Fact] public void GetProOpensThePaymentPageAndTheLicenceIsRefused() => Fresh.Run<SignInJobs>(nameof(GetProOpensThePaymentPageAndTheLicenceIsRefused));
        [Fact] public void TelemetryEventsReachTheService() => Fresh.Run<SignInJobs>(nameof(TelemetryEventsReachTheService));
    }

    public class WrongSecretProgramTests : IDisposable
    {
        /// <summary>
        /// With this secret the program's credentials are rejected.
        /// </summary>
        private readonly Backend _backend = new Backend("another-secret");

        public void Dispose() => _backend.Dispose();

        [Fact] public void RegisterWithAWrongSecretLogsTheStatusAndOpensNothing() => Fresh.Run<SignInJobs>(nameof(SignInJobs.RegisterWithAWrongSecretLogsTheStatusAndOpensNothing));
    }

    public class SignInJobs
    {
        /// <summary>
        /// The API base URL read from the environment; opened URLs are matched against it.
        /// </summary>
        private static readonly string Api = Environment.GetEnvironmentVariable("DALROTIA_API_URL");

        private readonly RunningProgram _program = RunningProgram.StartFresh();

        /// <summary>
        /// Polls RunningProgram.Opened until a URL starting with the API base plus path appears,
        /// and returns it; the assignment inside the lambda keeps the match for the return.
        /// </summary>
        private static string OpenedPage(string path)
        {
            string url = null;
            TestEnvironment.WaitFor(() => (url = RunningProgram.Opened().FirstOrDefault(o => o.StartsWith(Api + path))) != null);
            return url;
        }

        public void RegisterOpensTheLoginPageAndShowsTheSignedInName()
        {
            RunningProgram.Click(_program.Page, "Register");
            var loginUrl = OpenedPage("/login");

            Backend.Visit(loginUrl);
            // One second after a visit without a first name, the button still reads Register.
            Thread.Sleep(1000);
            Assert.Equal("Register", _program.Menu.ButtonRegisterText.Trim());

            Backend.Visit(loginUrl + "&first_name=Ann");
            TestEnvironment.WaitFor(() => _program.Menu.ButtonRegisterText.Trim() == "Ann");
            Assert.Equal("username_registered.png", _program.Menu.UserImage);
            // The signed-in name is also saved to AppData.json.
            TestEnvironment.WaitFor(() => File.ReadAllText("Repository/AppData.json").Contains("\"first_name\":\"Ann\""));

            // The button now labelled with the user's name opens the dashboard page.
            RunningProgram.Click(_program.Page, "Ann");
            Assert.Contains("Ann", Backend.Visit(OpenedPage("/dashboard")));
        }

        public void GetProOpensThePaymentPageAndTheLicenceIsRefused()
        {
            var getPro = _program.View<GetProVersionView>("viewGetProVersion").Model<GetProVersionViewModel>();
            var texts = new List<string>();
            // Records MessageText on every property change, under a lock because changes may come
            // from other threads; texts[0] is the first message after the click.
            getPro.PropertyChanged += (sender, e) => { lock (texts) texts.Add(getPro.MessageText); };

            RunningProgram.Click(_program.Page, "Get Pro");
            var paymentUrl = OpenedPage("/payment");
            Assert.StartsWith("Please wait, ", texts[0]);

            Assert.Contains("unpaid", Backend.Visit(paymentUrl + "&first_name=Bob"));
            // The payment page reports the user as unpaid, so no licence arrives: the message says
            // so, the program stays out of Pro, and the beta title remains.
            TestEnvironment.WaitFor(() => getPro.MessageText == "User license is null");
            Assert.False(ServiceLocator.Repository.AppData.IsProVersion);
            Assert.True(_program.Menu.IsButtonUserVisible);
            Assert.Equal("Software Updater Beta", _program.Menu.SoftwareUpdaterTitle);
        }

        public void TelemetryEventsReachTheService()
        {
            // The UI open event is tracked when the program starts.
            TestEnvironment.WaitFor(() => Backend.Visit(Api + "/track").Contains("Swu UI Open"));

            // Updating Firefox sends both the deploy start and deploy end events.
            _program.UpdatesRows().Select(r => RunningProgram.Find<Button>(r)).First(b => b.ClassId == "Firefox").SendClicked();

            TestEnvironment.WaitFor(() => Backend.Visit(Api + "/track").Contains("Swu App Deploy Start"));
            TestEnvironment.WaitFor(() => Backend.Visit(Api + "/track").Contains("Swu App Deploy End"));
        }

        public void RegisterWithAWrongSecretLogsTheStatusAndOpensNothing()
        {
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library/Logs/SoftwareUpdater.log");
            // Only log text written after this point is searched, by skipping the length read now.
            var logged = File.ReadAllText(log).Length;

            RunningProgram.Click(_program.Page, "Register");

            TestEnvironment.WaitFor(() => File.ReadAllText(log).Substring(logged).Contains("GetTemporaryTokenAsync failed. Response status code = Unauthorized"));
            // After the failure is logged, a short pause gives any late open call time to happen
            // before checking that nothing under the API base was opened.
            Thread.Sleep(500);
            Assert.DoesNotContain(RunningProgram.Opened(), o => o.StartsWith(Api));
        }
    }
}
