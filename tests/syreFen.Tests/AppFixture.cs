/*
 * Starts the backend (BackendServer on port 5080) and then the app through HostRuntime, and gives
 * tests static helpers that tap views, read them and wait on the screen HostRuntime reports.
 * Server and Car swap the backend data and the connected car between test steps, and each stops
 * the one it replaces. All data files go under the fixture's own temp directory. AppCollection
 * makes xUnit build one AppFixture for every class in the "app" collection and dispose of it after
 * the last of them.
 */
using System;
using System.IO;
using Android.App;
using CarStandIn;
using ServerStandIn;
using Xunit;

namespace syreFen.Tests
{
    /// <summary>
    /// Runs the app once in the host stand-in, from its launcher, with the server and car stand-ins on
    /// the ports of the app's settings. Tests share it in order, as one user would.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// One directory per test process, named with a new GUID, so files from an earlier run are
        /// never read.
        /// </summary>
        public static readonly string Work = Path.Combine(Path.GetTempPath(), "syrefen-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Cars = Path.Combine(AppContext.BaseDirectory, "cars");
        private BackendServer _server;
        private CarServer _car;

        public AppFixture()
        {
            Directory.CreateDirectory(Work);
            // Setting HOME moves the app's personal folder into Work, which is where
            // StoredAccountIsCheckedAgainWithItsKey looks for account.json.
            Environment.SetEnvironmentVariable("HOME", Work);
            // The backend is running before the app starts. Build and MinBuild of 1 keep the
            // update notice hidden, as LauncherOpensTheCarListWithItsButtons expects.
            Server("{\"Build\":1,\"MinBuild\":1,\"Users\":[],\"Orders\":[]}");
            HostRuntime.Start(typeof(syreFen.Droid.SplashActivity).Assembly);
            // Waits up to 20 s for MainActivity with its connect button. On a timeout, the screen
            // dump becomes the failure message.
            Assert.True(HostRuntime.WaitFor(() => HostRuntime.Current is syreFen.Droid.MainActivity && Screen.Contains("connect Button"), 20000), Screen);
        }

        public static string Screen => HostRuntime.Screen();

        /// <summary>Restarts the server with this data file.</summary>
        public string Server(string json)
        {
            _server?.Stop();
            var file = Path.Combine(Work, "server.json");
            File.WriteAllText(file, json);
            _server = new BackendServer(file, 5080);
            _server.Start();
            return file;
        }

        public void StopServer()
        {
            _server?.Stop();
            _server = null;
        }

        /// <summary>Runs the given sample car (or none) on the port of its series.</summary>
        public CarServer Car(string sample, int port = 0, Func<string, string> edit = null)
        {
            _car?.Stop();
            _car = null;
            if (sample == null)
                return null;
            var json = File.ReadAllText(Path.Combine(Cars, sample + ".json"));
            var file = Path.Combine(Work, sample + "-car.json");
            // edit rewrites the sample's JSON text before it is saved, so callers' Replace strings
            // must match the sample's exact spacing.
            File.WriteAllText(file, edit == null ? json : edit(json));
            // Port example: "f-series" starts with f and gets 6801, while "e-series" and
            // "unknown-variant" get 35000. A non-zero port, such as 35123 in the USB test, takes
            // precedence.
            _car = new CarServer(file, port != 0 ? port : sample.StartsWith("f") ? 6801 : 35000);
            _car.Start();
            return _car;
        }

        /// <summary>Back to the car list with nothing connected.</summary>
        public void Home()
        {
            HostRuntime.WaitIdle();
            // Backs out one activity at a time until MainActivity is on top.
            while (!(HostRuntime.Current is syreFen.Droid.MainActivity))
            {
                HostRuntime.Back();
                HostRuntime.WaitIdle();
            }
            HostRuntime.Menu("Cars");
            Idle();
        }

        public static void Idle() => HostRuntime.WaitIdle(500);

        /// <summary>
        /// Waits up to 15 s, and fails with the screen dump as the message.
        /// </summary>
        public static void Until(Func<bool> condition) => Assert.True(HostRuntime.WaitFor(condition, 15000), Screen);

        public static void Tap(string id, int row = -1)
        {
            HostRuntime.Tap(id, row);
            Idle();
        }

        /// <summary>
        /// Throws with the screen dump if the view is not found. The cast also throws if the view
        /// is not a TextView.
        /// </summary>
        public static string Text(string id, int row = -1) => ((Android.Widget.TextView)HostRuntime.Find(id, row) ?? throw new System.Exception(id + " not shown:\n" + Screen)).Text;

        /// <summary>
        /// A view that is not found counts as not visible.
        /// </summary>
        public static bool Visible(string id) => HostRuntime.Find(id)?.Visibility == Android.Views.ViewStates.Visible;

        public void Dispose()
        {
            // The app is stopped before its car and its backend.
            HostRuntime.Stop();
            _car?.Stop();
            _server?.Stop();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
