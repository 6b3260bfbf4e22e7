/*
 * Checks buying and redeeming a car licence: the store's answer, what the backend records, and
 * which purchase screen follows. Unpaid resets the store, Purchases and Account to a new user's
 * state, and every test class calls it in its constructor. ConnectLicensed builds on Unpaid to
 * reach the purchase-success screen, and the flash tests start from there. Store behaviour is set
 * up through InAppBillingImplementation, backend data through the fixture's Server, and tests read
 * the backend's data file back to check it.
 */
using System;
using System.IO;
using Android.App;
using Plugin.InAppBilling;
using syreFen.Droid;
using syreFen.Models;
using Xunit;
using static syreFen.Tests.AppFixture;

namespace syreFen.Tests
{
    [Collection("app")]
    public class LicenceTests
    {
        private readonly AppFixture _app;

        public LicenceTests(AppFixture app)
        {
            _app = app;
            Unpaid();
        }

        /// <summary>The store, the app's purchases and the account as a new user has them.</summary>
        public static void Unpaid()
        {
            InAppBillingImplementation.Reset();
            Purchases.PurchasedItems().Clear();
            // Clears any purchase left waiting for sync by an earlier test, such as GPA.2 in
            // LoadPurchasesRecordsVerifiedOrdersTakesTheNextIdAndKeepsRetries.
            typeof(Purchases).GetProperty("RetrySyncPurchase").SetValue(null, null);
            if (Account.Exists)
                Account.Forget();
        }

        /// <summary>Connects the sample car with a licence that a test has paid for in the store.</summary>
        public static CarStandIn.CarServer ConnectLicensed(AppFixture app, string sample = "e-series")
        {
            var car = app.Car(sample);
            // Without this call the store leaves the purchase unpaid, as
            // UnpaidPurchaseStaysOnThePurchaseScreen shows.
            InAppBillingImplementation.PayNextPurchase();
            CarLinkTests.Connect(app, BaseFragment.BaseFragmentType.Purchase);
            Tap("purchase_buy");
            Until(() => BaseFragment.Active == BaseFragment.BaseFragmentType.PurchaseSuccess && Visible("continue_button"));
            return car;
        }

        [Fact]
        public void UnpaidPurchaseStaysOnThePurchaseScreen()
        {
            _app.Car("e-series");
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            // With no account, sign-in is offered and redeeming is not.
            Assert.True(Visible("purchase_signin"));
            Assert.False(Visible("purchase_redeem"));
            Tap("purchase_buy");
            Until(() => Visible("purchase_status"));
            Assert.Contains("not completed", Text("purchase_status"));
            Assert.Equal(BaseFragment.BaseFragmentType.Purchase, BaseFragment.Active);
            // Nothing was licensed.
            Assert.Equal(PurchaseOrigin.None, Operation.Purchased());
        }

        [Fact]
        public void PaidPurchaseIsRecordedByTheServerAndLicensesTheCar()
        {
            // The data file path is kept so the test can check that the order reached it.
            var data = _app.Server("{\"Build\":1,\"Users\":[],\"Orders\":[]}");
            ConnectLicensed(_app);
            Assert.Equal(PurchaseOrigin.Google, Operation.Purchased());
            // The backend wrote the paid car's VIN into its data file.
            Assert.Contains(CarLinkTests.EVin, File.ReadAllText(data));
            Assert.Equal(CarLinkTests.EVin, Text("vin"));
        }

        [Fact]
        public void LoadPurchasesRecordsVerifiedOrdersTakesTheNextIdAndKeepsRetries()
        {
            // The backend knows only order GPA.1, for the first VIN, with FlashMode 3.
            _app.Server("{\"Build\":1,\"Users\":[],\"Orders\":[{\"OrderId\":\"GPA.1\",\"PurchaseToken\":\"t1\",\"ProductId\":\"general_license\",\"VIN\":\"WBAPU9350BE000001\",\"FlashMode\":3,\"XWE\":[],\"Updated\":\"2026-01-01T00:00:00Z\"}]}");
            InAppBillingImplementation.Own(new InAppBillingPurchase { Id = "GPA.1", PurchaseToken = "t1", ProductId = "general_license", Payload = "{\"VIN\":\"WBAPU9350BE000001\"}", TransactionDateUtc = DateTime.UtcNow });
            // GPA.2 is owned in the store but unknown to the backend.
            InAppBillingImplementation.Own(new InAppBillingPurchase { Id = "GPA.2", PurchaseToken = "t2", ProductId = "general_license_2", Payload = "{\"VIN\":\"WBAPX5350AE000002\"}", TransactionDateUtc = DateTime.UtcNow });
            InAppBillingImplementation.SetProduct("general_license_3", "4.99", "EUR");
            // The price is emptied first, so the 4.99EUR asserted below must come from
            // LoadPurchases.
            typeof(Purchases).GetProperty("ProductPriceESeriesGoogle").SetValue(null, "");

            Assert.True(Purchases.LoadPurchases().Result);
            Assert.True(Purchases.IsPurchased("WBAPU9350BE000001"));
            // The backend's FlashMode 3 is stored on the car as Track.
            Assert.Equal(Operation.FlashOption.Track, Cars.FindCar("WBAPU9350BE000001").FlashMode);
            Assert.False(Purchases.IsPurchased("WBAPX5350AE000002"));
            // The order the backend does not know is held for a later sync, with the VIN taken
            // from its payload.
            Assert.Equal("GPA.2", Purchases.RetrySyncPurchase.Id);
            Assert.Equal("WBAPX5350AE000002", Purchases.RetrySyncPurchase.VIN);
            // Price and currency are joined with no space: 4.99 and EUR give 4.99EUR, taken from
            // general_license_3.
            Assert.Equal("4.99EUR", Purchases.ProductPriceESeriesGoogle);

            // The licence list the app registers at start shows the verified car.
            var licences = new LicensesViewModel();
            licences.LoadItemsCommand.Execute(null);
            Assert.Contains(licences.Items, l => l.VIN == "WBAPU9350BE000001");
        }

        [Fact]
        public void RedeemSpendsOneCreditOfTheAccount()
        {
            // The account starts with one E-series credit.
            var data = _app.Server(StartAndAccountTests.Data(eCredits: 1));
            StartAndAccountTests.Login(_app, "driver@test", StartAndAccountTests.Password);
            Until(() => Account.Exists);
            _app.Car("e-series");
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            // The user is logged in, so sign-in is hidden.
            Assert.False(Visible("purchase_signin"));
            Tap("purchase_redeem");
            Until(() => BaseFragment.Active == BaseFragment.BaseFragmentType.Redeem && Visible("redeem_okay"));
            Assert.Equal(PurchaseOrigin.Web, Operation.Purchased());
            // The credit is spent both in the app and in the backend file, going from 1 to 0.
            Assert.Equal(0, Account.RedeemableESeries);
            Assert.Contains("\"RedeemableESeries\": 0", File.ReadAllText(data));

            // The licensed car is offered no second purchase: OK leads on to flashing.
            Tap("redeem_okay");
            Until(() => BaseFragment.Active == BaseFragment.BaseFragmentType.Flash && Visible("flash_rwd_button"));
        }

        [Fact]
        public void RedeemIsRefusedWhenTheCreditIsGone()
        {
            _app.Server(StartAndAccountTests.Data(eCredits: 1));
            StartAndAccountTests.Login(_app, "driver@test", StartAndAccountTests.Password);
            Until(() => Account.Exists);
            // The account logged in holding one credit, then the backend restarts with none. The
            // redeem button is still offered, but the backend refuses the redemption.
            _app.Server(StartAndAccountTests.Data(eCredits: 0));
            _app.Car("e-series");
            CarLinkTests.Connect(_app, BaseFragment.BaseFragmentType.Purchase);
            Tap("purchase_redeem");
            Until(() => Visible("purchase_status"));
            Assert.Equal("The credit could not be redeemed.", Text("purchase_status"));
            Assert.Equal(PurchaseOrigin.None, Operation.Purchased());
        }
    }
}
