/*
 * Checks the app's start, login, logout, the stored account, saved cars and the update notice,
 * each against backend data built by Data. Login and Data are also used by LicenceTests. Login
 * only types and taps, so callers must wait for the outcome themselves. The assembly attribute
 * turns off xUnit parallel runs for the whole test assembly, which the shared AppFixture,
 * HostRuntime and static app state require.
 */
using System.IO;
using Android.App;
using nordaNo.Tools;
using syreFen.Models;
using Xunit;
using static syreFen.Tests.AppFixture;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace syreFen.Tests
{
    [Collection("app")]
    public class StartAndAccountTests
    {
        public const string Password = "secret123";
        private readonly AppFixture _app;

        public StartAndAccountTests(AppFixture app)
        {
            _app = app;
            LicenceTests.Unpaid();
        }

        /// <summary>
        /// Builds backend data with a single user. eCredits sets RedeemableESeries, build sets
        /// Build, and cars is raw JSON for the user's car list. The stored password is Strings.MD5
        /// of a fixed prefix plus Strings.MD5 of Password, which is the value a login with Password
        /// is expected to match.
        /// </summary>
        public static string Data(int eCredits = 0, int build = 1, string cars = "[]") =>
            "{\"Build\":" + build + ",\"MinBuild\":1,\"Orders\":[],\"Users\":[{\"Id\":1,\"Name\":\"Driver\",\"Email\":\"driver@test\",\"Key\":\"key-1\"," +
            "\"Password\":\"" + Strings.MD5("bm$" + Strings.MD5(Password)) + "\",\"RedeemableESeries\":" + eCredits + ",\"RedeemableFSeries\":0,\"Cars\":" + cars + "}]}";

        public static void Login(AppFixture app, string email, string password)
        {
            app.Home();
            Tap("login");
            HostRuntime.Type("email_input", email);
            HostRuntime.Type("password_input", password);
            Tap("login_request");
        }

        [Fact]
        public void LauncherOpensTheCarListWithItsButtons()
        {
            _app.Home();
            Assert.StartsWith("== MainActivity", Screen);
            Assert.True(Visible("connect"));
            Assert.True(Visible("login"));
            // Purchases and the account were checked at start, and the app's build is current.
            Assert.False(Visible("internet"));
            Assert.False(Visible("updatenotice"));

            // A car added off the UI thread, as a background load would, is listed; a VIN no other
            // test saves, so removing the row leaves the list as it was.
            var car = new Car { VIN = "WBAPM7356AE000003" };
            // Task.Run adds the car from a thread-pool thread rather than the UI thread.
            System.Threading.Tasks.Task.Run(() => syreFen.Droid.CarsFragment.ViewModel.AddCar(car)).Wait();
            Until(() => Text("savedvehicles") == "Your saved vehicles" && Screen.Contains(car.VIN));
            HostRuntime.Run(() => syreFen.Droid.CarsFragment.ViewModel.Items.Remove(car));
            // The row's icon can also be made from code, with no image or size.
            HostRuntime.Run(() => new syreFen.Droid.Views.IconImageView(HostRuntime.Current));
            // Neither step may leave an error recorded by HostRuntime.
            Assert.Empty(HostRuntime.Errors);
        }

        [Fact]
        public void LoginStoresTheAccountAndItsCarsAndLogOutForgetsThem()
        {
            // The user owns one car, with FlashMode 2 and no XWE entries.
            _app.Server(Data(cars: "[{\"VIN\":\"WBA8B7104GK517320\",\"FlashMode\":2,\"XWE\":[]}]"));
            Login(_app, "driver@test", Password);
            Until(() => Visible("connect") && !Visible("login"));
            Assert.True(Account.Exists);
            // The account's car counts as provisioned before it is ever connected.
            Assert.True(Account.IsProvisioned("WBA8B7104GK517320"));
            Until(() => Screen.Contains("WBA8B7104GK517320"));
            Assert.Contains("Log out", Screen);

            // The account's car, saved without its details, is read and licensed when it is connected.
            _app.Car("f-series");
            // The f-series sample carries this VIN, so Connect lands on Flash with no purchase
            // screen.
            CarLinkTests.Connect(_app, syreFen.Droid.BaseFragment.BaseFragmentType.Flash);
            _app.Home();
            HostRuntime.Menu("Log out");
            Until(() => Visible("login") && !Screen.Contains("WBA8B7104GK517320"));
            Assert.False(Account.Exists);
            // Logging out also removes the account's car from Cars.
            Assert.Null(Cars.FindCar("WBA8B7104GK517320"));
        }

        [Fact]
        public void LoginNamesTheFirstMissingDetail()
        {
            Login(_app, "", "");
            // The empty email is reported first, even though the password is also empty.
            Assert.Equal("Please enter your email address.", Text("login_status"));
            HostRuntime.Type("email_input", "driver@test");
            Tap("login_request");
            Assert.Equal("Please enter your password.", Text("login_status"));
            // A password of "short" is refused with the general message.
            HostRuntime.Type("password_input", "short");
            Tap("login_request");
            Assert.Equal("Please correct your details.", Text("login_status"));
        }

        [Fact]
        public void LoginWithoutNetworkShowsTheNoInternetDialogAndRetries()
        {
            _app.Server(Data());
            // Network is turned off for the host. The finally block turns it back on so later
            // tests are not left offline.
            HostRuntime.Network = false;
            try
            {
                Login(_app, "driver@test", Password);
                Assert.Contains("dialog \"No internet connection\"", Screen);
                // The login button is usable again after the failure.
                Assert.True(HostRuntime.Find("login_request").Enabled);
                Assert.False(Account.Exists);

                HostRuntime.Network = true;
                HostRuntime.DialogButton("Retry");
                Until(() => Account.Exists && Visible("connect"));
            }
            finally
            {
                HostRuntime.Network = true;
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedByTheServer()
        {
            _app.Server(Data());
            Login(_app, "driver@test", "wrong-password");
            Until(() => Text("login_status") == "Please correct your details.");
            Assert.False(Account.Exists);
            Assert.True(Visible("login_request"));
        }

        [Fact]
        public void StoredAccountIsCheckedAgainWithItsKey()
        {
            _app.Server(Data(eCredits: 2));
            // Stores the account directly, without a login, as if an earlier session had left it.
            Account.Email = "driver@test";
            Account.Key = "key-1";
            Account.LoggedIn = true;
            Account.Save();
            Assert.Equal(AccountStatus.CHECKED, Account.Check().Result);
            // Check refreshes the credits from the backend, giving 2.
            Assert.Equal(2, Account.RedeemableESeries);

            // No server: the account stays, unchecked.
            _app.StopServer();
            // With the backend stopped, the result is NO_INTERNET and the account is kept.
            Assert.Equal(AccountStatus.NO_INTERNET, Account.Check().Result);
            Assert.True(Account.Exists);

            // A key the server no longer knows logs the account out.
            _app.Server("{\"Build\":1,\"Users\":[],\"Orders\":[]}");
            // The new backend has no users, so key-1 is unknown.
            Assert.Equal(AccountStatus.NOT_LOGGED_IN, Account.Check().Result);
            Assert.False(Account.Exists);
            // account.json, which sits under Work because of the fixture's HOME, is deleted as
            // well.
            Assert.False(File.Exists(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create), "account.json")));
        }

        [Fact]
        public void SavedCarsSurviveARestart()
        {
            Cars.SaveCar(new Car { VIN = "WBAPM7356AE231845", FlashMode = Operation.FlashOption.Track }, false);
            // Clearing the private static _cars field means FindCar below must answer without the
            // list held in memory, as it would after a restart.
            typeof(Cars).GetField("_cars", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Assert.Equal(Operation.FlashOption.Track, Cars.FindCar("WBAPM7356AE231845").FlashMode);
        }

        [Fact]
        public void NewerServerBuildShowsTheUpdateNotice()
        {
            // Build 5 is above the app's build, and the notice appears after CheckBuild and a
            // return to the car list.
            _app.Server(Data(build: 5));
            Release.CheckBuild().Wait();
            _app.Home();
            Assert.True(Visible("updatenotice"));
            Tap("update");
            // Tapping update opens the app's store page.
            Assert.Contains("market://details?id=com.syrefen.droid", Plugin.Share.CrossShare.Opened);

            // Setting build 1 again hides the notice and restores the state later tests expect.
            _app.Server(Data(build: 1));
            Release.CheckBuild().Wait();
            _app.Home();
            Assert.False(Visible("updatenotice"));
        }
    }
}
