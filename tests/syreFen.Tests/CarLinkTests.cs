/*
 * Drives the app's connect flow against CarServer samples and checks which screen it lands on, and
 * what Operation and Cars then hold for the car. Each test starts unpaid through
 * LicenceTests.Unpaid. It picks a sample, or none, with the fixture's Car, often editing the
 * sample's JSON first, and then calls Connect, which the other test classes reuse. The last two
 * tests call Vin and Operation.HWELVersion directly, with no app screen or car.
 */
using System;
using Android.App;
using nordaNo.Tools;
using syreFen.Droid;
using Xunit;
using static syreFen.Tests.AppFixture;

namespace syreFen.Tests
{
    [Collection("app")]
    public class CarLinkTests
    {
        /// <summary>
        /// The VIN of the "e-series" sample, as CarWithoutLicenceIsSavedAndOffersThePurchase
        /// asserts. Other test classes use it to look up the saved car.
        /// </summary>
        public const string EVin = "WBAPM7356AE231845";
        private readonly AppFixture _app;

        public CarLinkTests(AppFixture app)
        {
            _app = app;
            LicenceTests.Unpaid();
        }

        public static void Connect(AppFixture app, BaseFragment.BaseFragmentType expected)
        {
            app.Home();
            Tap("connect");
            // Putting WaitIdle(500) inside the condition lets the screen settle before the caller
            // reads any view.
            Until(() => BaseFragment.Active == expected && HostRuntime.WaitIdle(500));
        }

        [Fact]
        public void CarWithoutLicenceIsSavedAndOffersThePurchase()
        {
            _app.Car("e-series");
            Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            Assert.Equal(EVin, Text("purchase_vin"));
            Assert.True(Visible("purchase_buy"));
            Assert.True(Operation.Car.Connected);
            Assert.Equal(Operation.SupportedSeries.E, Operation.LastSeriesConnection);
            // The car is saved with its ZB even though it has no licence.
            Assert.Equal("7630155", Cars.FindCar(EVin).ZB);
        }

        [Fact]
        public void FSeriesCarIsReadOverEnet()
        {
            _app.Car("f-series");
            Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            Assert.Equal(Operation.SupportedSeries.F, Operation.LastSeriesConnection);
            Assert.True(Operation.IsFSeriesConnection());
            Assert.Equal(4, Operation.Car.Details.XWE.Count);
        }

        [Fact]
        public void UnknownEngineVariantShowsTheIncompatibleScreenWithTheDecodedCar()
        {
            _app.Car("unknown-variant");
            Connect(_app, BaseFragment.BaseFragmentType.Incompatible);
            Assert.Equal("2008 BMW 335i", Text("flashDetailsModel"));
            Assert.Equal("7564190", Text("flashDetailsSoftware"));
            Assert.True(Operation.Car.Incompatible);
            Assert.False(Operation.Car.Connected);
        }

        [Fact]
        public void UnsupportedSoftwareShowsTheDifferentScreen()
        {
            // Replace must match the sample's exact text, spacing included. If it matched nothing,
            // the car would keep its usual ZB and the test would land on Purchase instead.
            _app.Car("e-series", edit: json => json.Replace("\"ZB\": \"7630155\"", "\"ZB\": \"7000001\""));
            Connect(_app, BaseFragment.BaseFragmentType.Different);
            Assert.False(Operation.Car.Connected);
        }

        [Fact]
        public void CarWithoutCodingShowsTheMissingCodingScreen()
        {
            // The VIN is also changed, which keeps this car apart from the EVin car that
            // FlashChangesTheCarsModeAndSavesIt saves, whose stored coding outlives a later
            // connect.
            _app.Car("e-series", edit: json => json.Replace("\"Coding\": \"0A1F3C00B2407D1E9055C3A8\"", "\"Coding\": \"\"").Replace(EVin, "WBAPN53508P094112"));
            Connect(_app, BaseFragment.BaseFragmentType.MissingCoding);
            Assert.Equal("No (RWD only)", Text("awd"));
            // For an E-series car, the software line shows the ZB followed by an out-of-date note.
            Assert.Equal("7630155 (sw out-of-date)", Text("sw_date"));

            // An F-series car shows the version of its HWEL entry.
            _app.Car("f-series", edit: json => json.Replace("\"Coding\": \"1C0F00A82B4410FF3E07D9\"", "\"Coding\": \"\"").Replace("WBA8B7104GK517320", "WBG2C9607WV975436"));
            Connect(_app, BaseFragment.BaseFragmentType.MissingCoding);
            // For an F-series car, the software line shows the HWEL version instead, formatted as
            // in HwelVersionComesFromTheHwelEntry.
            Assert.Equal("0000215A 008.001.002 (sw out-of-date)", Text("sw_date"));
        }

        [Fact]
        public void NoCarShowsTheConnectionScreen()
        {
            _app.Car(null);
            Connect(_app, BaseFragment.BaseFragmentType.Connection);
            Assert.True(Visible("connection_help"));
            Tap("connection_okay");
            Assert.True(Visible("connect"));
        }

        [Fact]
        public void UsbCableReadsTheCarBehindIt()
        {
            // Points SYREFEN_CABLE at port 35123, the port given to Car below, so the car is read
            // through the USB path.
            Environment.SetEnvironmentVariable("SYREFEN_CABLE", "127.0.0.1:35123");
            try
            {
                _app.Car("e-series", 35123);
                HostRuntime.UsbAttach();
                // Waits for both the attach and the USB permission before connecting.
                Until(() => Operation.Car.UsbConnected && AndroidUsbStatus.PermissionGranted);
                Connect(_app, BaseFragment.BaseFragmentType.Purchase);
                Assert.Equal(EVin, Operation.Car.Details.VIN);
                Assert.True(Operation.IsESeriesConnection());
                // A USB link reports no Wi-Fi network.
                Assert.Null(Operation.ConnectedWifi());
            }
            finally
            {
                // The finally block undoes the attach and clears the variable even if an assertion
                // fails, so later tests connect over the network.
                HostRuntime.UsbDetach();
                Environment.SetEnvironmentVariable("SYREFEN_CABLE", null);
            }
            // Later tests must not start while the USB link is still reported as connected.
            Until(() => !Operation.Car.UsbConnected);
        }

        [Fact]
        public void VinIsDecodedFromItsTypeCodeAndYear()
        {
            var known = new Vin("WBA8B7104GK517320");
            Assert.Equal("340i", known.GetVehicleModel());
            Assert.Equal(2016, known.Decoded.Year);
            Assert.Equal(VinData.VehicleDrivetrain.xDrive, known.Decoded.Drivetrain);
            // This VIN has the same tenth character as the known one but an unknown type code, so
            // the model comes back empty while the year is still 2016.
            var unknown = new Vin("WBAZZ9999GK517320");
            Assert.Equal(string.Empty, unknown.GetVehicleModel());
            Assert.Equal(2016, unknown.Decoded.Year);
        }

        [Fact]
        public void HwelVersionComesFromTheHwelEntry()
        {
            // Worked example: of the two entries, only the HWEL_ one counts. Its id 0000215A is
            // kept and 008_001_002 becomes 008.001.002. When there is no HWEL_ entry, the result
            // is an empty string.
            Assert.Equal("0000215A 008.001.002", Operation.HWELVersion(new System.Collections.Generic.List<string> { "BTLD_00002A3F_008_001_004", "HWEL_0000215A_008_001_002" }));
            Assert.Equal(string.Empty, Operation.HWELVersion(new System.Collections.Generic.List<string> { "SWFL_00002B7C_008_001_003" }));
        }
    }
}
