/*
 * Checks flashing and the Tools menu on a connected car, both with a licence paid through
 * LicenceTests.ConnectLicensed and without one. Results are read from the screen, from the
 * CarServer's DriveMode and FaultCodes, and from the car saved in Cars. Lost links are produced by
 * stopping the CarServer partway through a test.
 */
using Android.App;
using syreFen.Droid;
using syreFen.Models;
using Xunit;
using static syreFen.Tests.AppFixture;

namespace syreFen.Tests
{
    [Collection("app")]
    public class FlashAndToolsTests
    {
        private readonly AppFixture _app;

        public FlashAndToolsTests(AppFixture app)
        {
            _app = app;
            LicenceTests.Unpaid();
        }

        /// <summary>
        /// From the purchase-success screen, Continue leads to the flash screen. The returned
        /// CarServer lets tests see what the app wrote to the car.
        /// </summary>
        private CarStandIn.CarServer FlashScreen()
        {
            var car = LicenceTests.ConnectLicensed(_app);
            Tap("continue_button");
            Until(() => BaseFragment.Active == BaseFragment.BaseFragmentType.Flash && Visible("flash_rwd_button"));
            return car;
        }

        [Fact]
        public void FlashChangesTheCarsModeAndSavesIt()
        {
            var car = FlashScreen();
            Tap("flash_rwd_button");
            Until(() => Text("flashDetailsStatus") == "RWD flashed.");
            Assert.Equal("RWD", car.DriveMode);
            Assert.Equal("RWD", Text("flashDetailsMode"));
            // The progress bar ends at 100 once the flash is complete.
            Assert.Equal(100, ((Android.Widget.ProgressBar)HostRuntime.Find("flash_progress_bar")).Progress);
            var saved = Cars.FindCar(CarLinkTests.EVin);
            Assert.Equal(Operation.FlashOption.RWD, saved.FlashMode);
            Assert.True(saved.Uptodate);
            Assert.NotEqual(System.DateTime.MinValue, saved.CodingBackup);

            // The coding kept at the backup survives the next Connect of the recoded car.
            _app.Car("e-series", edit: json => json.Replace("0A1F3C00B2407D1E9055C3A8", "0ACC33189AFBFC50F28E2A6E"));
            // The car is now licensed, so Connect goes straight to Flash.
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Flash);
            // The saved coding and backup time still belong to the flash, not to the recoded car.
            Assert.Equal("0A1F3C00B2407D1E9055C3A8", Cars.FindCar(CarLinkTests.EVin).Coding);
            Assert.Equal(saved.CodingBackup, Cars.FindCar(CarLinkTests.EVin).CodingBackup);
        }

        [Fact]
        public void FlashIsRefusedWithoutALicence()
        {
            var car = _app.Car("e-series");
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            // Called directly without a licence, FlashCar returns false and leaves the car's
            // DriveMode unchanged.
            Assert.False(Operation.FlashCar(Operation.FlashOption.Snow, false));
            Assert.NotEqual("Snow", car.DriveMode);
        }

        [Fact]
        public void LostLinkShowsTheConnectionScreen()
        {
            // A licensed car goes from Connect straight to the flash screen, with its link watched.
            var car = LicenceTests.ConnectLicensed(_app);
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Flash);
            // Stopping the CarServer cuts the link, and the app must notice this without any tap.
            car.Stop();
            Until(() => BaseFragment.Active == BaseFragment.BaseFragmentType.Connection);
            Assert.False(Operation.Car.Connected);
        }

        [Fact]
        public void ToolsNeedAConnectedCarWithALicence()
        {
            _app.Car(null);
            _app.Home();
            HostRuntime.Menu("Tools");
            Idle();
            // Row 0 is the first tool in the list. Its status text and buttons are read from that
            // row.
            Assert.Equal("Connect to a vehicle to use this tool.", Text("statusmessage", 0));
            Assert.False(HostRuntime.Find("button1", 0).Enabled);

            _app.Car("e-series");
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            HostRuntime.Menu("Tools");
            Idle();
            Assert.Equal("This vehicle has no licence.", Text("statusmessage", 0));
            // With the car connected but unlicensed, the clear button also stays disabled.
            Assert.False(HostRuntime.Find("button2", 0).Enabled);
        }

        [Fact]
        public void FaultCodesAreReadAndCleared()
        {
            var car = LicenceTests.ConnectLicensed(_app);
            HostRuntime.Menu("Tools");
            Idle();
            Tap("button1", 0);
            // button1 reads the fault codes into DtcActivity, and the sample car holds two of
            // them.
            Until(() => HostRuntime.Current is DtcActivity && Text("dtc_message") == "2 fault codes:");
            Assert.Contains("2A8200 Fuel pressure sensor", Text("dtc_list"));
            Tap("dtc_close");

            Tap("button2", 0);
            Until(() => Text("statusmessage", 0) == "Fault codes cleared.");
            // button2 clears the codes on the CarServer itself.
            Assert.Empty(car.FaultCodes);
        }

        [Fact]
        public void ClearThatFailsSaysSo()
        {
            var car = LicenceTests.ConnectLicensed(_app);
            HostRuntime.Menu("Tools");
            Idle();
            // The car is stopped after the Tools screen is already open, so clearing fails during
            // use rather than being disabled beforehand.
            car.Stop();
            Tap("button2", 0);
            Until(() => Text("statusmessage", 0) == "Fault codes could not be cleared.");
        }
    }
}
