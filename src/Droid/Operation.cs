/*
 * Holds the link to the car in static state and drives the steps from connecting to flashing.
 * GatherDetails drops any earlier link, then tries USB, the Wi-Fi adapter and ENET in that order.
 * It reads the car over the first UdsClient that answers, stores the result in Car.Details and
 * LastCar, and picks the next screen by compatibility, coding and licence. FlashCar,
 * ReadFaultCodes and ClearFaultCodes all reuse that same _client, so a successful GatherDetails
 * must come first. Watch keeps one timer that clears Car.Connected and shows the connection screen
 * once the link stops answering.
 */
using System.Net.Sockets;
using syreFen.Models;
using System.Timers;
using Plugin.InAppBilling;
using System.Net.Http;
using System.Runtime.CompilerServices;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using nordaNo.Cable;
using nordaNo.CustomCable;
using nordaNo.Flashing;
using nordaNo.Models;
using Plugin.Connectivity;
using Plugin.CurrentActivity;
using syreFen;
using syreFen.Droid;

/// <summary>
/// The app's link to the car: picks the cable, reads the car's details, routes to the right screen,
/// flashes a drive mode and reads or clears fault codes. Every member is static.
/// </summary>
public static class Operation
{
    /// <summary>
    /// These values are cast to and from the car's drive-mode byte: GatherDetails reads it, and
    /// FlashCar writes it, e.g. RWD is 2.
    /// </summary>
    public enum FlashOption { None, AWD, RWD, Track, Snow }

    public enum SupportedSeries { E, F }

    /// <summary>
    /// Connected becomes true only in GatherDetails' last branch, after a compatible car with
    /// coding has been saved.
    /// </summary>
    public static class Car
    {
        public static syreFen.Models.Car Details { get; set; } = new syreFen.Models.Car();
        public static bool Connected { get; set; }
        public static bool UsbConnected { get; set; }
        public static bool Incompatible { get; set; }
    }

    /// <summary>
    /// Set only by GatherDetails, and kept when the link drops, so result screens can still show
    /// the last car read.
    /// </summary>
    public static syreFen.Models.Car LastCar { get; private set; } = new syreFen.Models.Car();
    public static SupportedSeries LastSeriesConnection { get; private set; }

    private enum Link { None, Usb, Wifi, Enet }
    private static Link _link;
    private static UdsClient _client;
    private static Timer _watch;
    private static readonly Logger _log = LogManager.GetLogger("Operation");

    /// <summary>
    /// With no car, this is true only while connected over an E series link. With a car, it is true
    /// when the car has no XWE entries.
    /// </summary>
    public static bool IsESeries(syreFen.Models.Car car = null) => car == null ? Car.Connected && LastSeriesConnection == SupportedSeries.E : car.XWE.Count == 0;

    /// <summary>
    /// The car argument has no default, so a call with no arguments resolves to the overload below.
    /// </summary>
    public static bool IsFSeries(syreFen.Models.Car car) => car == null ? Car.Connected && LastSeriesConnection == SupportedSeries.F : car.XWE.Count > 0;

    /// <summary>The car last read, connected or not, is F series.</summary>
    public static bool IsFSeries() => LastSeriesConnection == SupportedSeries.F;

    /// <summary>
    /// USB and the Wi-Fi adapter both count as E series links, and only ENET counts as F series.
    /// </summary>
    public static bool IsESeriesConnection() => _link == Link.Usb || _link == Link.Wifi;

    public static bool IsFSeriesConnection() => _link == Link.Enet;

    /// <summary>
    /// A null vin falls back to the connected car. A store purchase is checked before web
    /// provisioning, so it wins when both exist.
    /// </summary>
    public static PurchaseOrigin Purchased(string vin = null)
    {
        vin = vin ?? Car.Details.VIN;
        if (Purchases.IsPurchased(vin))
            return PurchaseOrigin.Google;
        return Account.IsProvisioned(vin) ? PurchaseOrigin.Web : PurchaseOrigin.None;
    }

    /// <summary>
    /// Returns the client only on a Wi-Fi link that still answers, and null otherwise.
    /// </summary>
    public static UdsClient ConnectedWifi() => _link == Link.Wifi && _client != null && _client.Alive() ? _client : null;

    public static bool ConnectedEnet() => _link == Link.Enet && _client != null && _client.Alive();

    public static bool InternetConnection() => CrossConnectivity.Current.IsConnected;

    public static string HWELVersion(List<string> xwe)
    {
        // "HWEL_0000215A_008_001_002" gives "0000215A 008.001.002".
        var parts = xwe.Find(x => x.StartsWith("HWEL_"))?.Split('_');
        // Only the first HWEL_ entry is used. A missing entry, or one with fewer than three parts,
        // gives an empty string.
        return parts == null || parts.Length < 3 ? string.Empty : parts[1] + " " + string.Join(".", parts.Skip(2));
    }

    private static string Setting(int id) => Android.App.Application.Context.Resources.GetString(id);

    /// <summary>
    /// Returns at once when a client already exists, so in OpenLink the first link that answers
    /// wins and later links are not tried.
    /// </summary>
    private static void Open(Link link, ICustomCableInterfaceAdapter adapter, string port)
    {
        if (_client != null)
            return;
        try
        {
            adapter.Init(port);
            var client = new UdsClient(adapter);
            // A client that opens but does not answer is disposed, and _client stays null for the
            // next link.
            if (client.Alive())
            {
                _client = client;
                _link = link;
                return;
            }
            client.Dispose();
        }
        catch (Exception e)
        {
            // On an exception only the adapter is disposed, and _client stays null.
            _log.Info(e, "no answer on " + link);
            adapter.Dispose();
        }
    }

    /// <summary>
    /// USB when the cable has permission, else the Wi-Fi adapter (E series), else ENET (F series).
    /// </summary>
    private static void OpenLink()
    {
        // The timer and the previous client are torn down first, so each GatherDetails starts from
        // no link.
        _watch?.Stop();
        _client?.Dispose();
        _client = null;
        _link = Link.None;
        // USB is tried only with permission, on port "FTDI0". The other two addresses come from
        // string resources.
        if (AndroidUsbStatus.PermissionGranted)
            Open(Link.Usb, new AndroidUsbAdapter(CrossCurrentActivity.Current.Activity), "FTDI0");
        Open(Link.Wifi, new TcpCableAdapter(), Setting(Resource.String.wifi_adapter));
        Open(Link.Enet, new TcpCableAdapter(), Setting(Resource.String.enet_address));
    }

    public static void GatherDetails()
    {
        // Both flags are reset first, so a failed or redirected read never leaves the previous car
        // marked connected.
        Car.Connected = false;
        Car.Incompatible = false;
        try
        {
            OpenLink();
            if (_client == null)
            {
                BaseFragment.ShowConnection();
                return;
            }

            // The series follows the link type, not the data read.
            var series = _link == Link.Enet ? SupportedSeries.F : SupportedSeries.E;
            var car = new syreFen.Models.Car
            {
                VIN = _client.ReadString(Did.VIN),
                Variant = _client.ReadString(Did.Variant),
                Coding = _client.ReadString(Did.Coding),
                Fingerprint = _client.ReadString(Did.Fingerprint),
                PartNo = _client.ReadString(Did.PartNo),
                SerialNo = _client.ReadString(Did.SerialNo),
                FlashMode = (FlashOption)_client.ReadByte(Did.DriveMode)
            };
            // F series software is a semicolon list, e.g. "A;B;;C" gives three XWE entries because
            // empties are dropped. E series keeps the raw string in ZB.
            var software = _client.ReadString(Did.Software);
            if (series == SupportedSeries.F)
                car.XWE = software.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            else
                car.ZB = software;

            Car.Details = car;
            // A saved car that was read before keeps its mode, coding and its backup, and last
            // update; one known only from the account or the store has no details to carry over.
            var saved = Cars.FindCar(car.VIN);
            // Any saved car passes on Uptodate and Account. TransferActive runs only when the
            // saved car has a Variant.
            if (saved != null)
            {
                if (!string.IsNullOrEmpty(saved.Variant))
                    saved.TransferActive();
                car.Uptodate = saved.Uptodate;
                car.Account = saved.Account;
            }
            // F series is checked against the first field of the HWEL version, e.g. "0000215A
            // 008.001.002" gives "0000215A", and E series against ZB.
            car.Compatibility = CompatibilityCheck.Check(car.Variant, series == SupportedSeries.F ? HWELVersion(car.XWE).Split(' ')[0] : car.ZB);
            LastCar = car;
            LastSeriesConnection = series;

            // Screens are chosen in this order: incompatible, different, then missing coding (no
            // coding and no backup ever taken). Otherwise the car is saved and goes to flashing if
            // licensed, or to purchase if not.
            if (car.Compatibility == CompatibilityCheck.Incompatible)
            {
                Car.Incompatible = true;
                BaseFragment.ShowIncompatible();
            }
            else if (car.Compatibility == CompatibilityCheck.Different)
                BaseFragment.ShowDifferent();
            else if (car.Coding.Length == 0 && car.CodingBackup == DateTime.MinValue)
                BaseFragment.ShowMissingCoding();
            else
            {
                // This is the only branch that marks the car connected and saves it.
                Car.Connected = true;
                Cars.SaveCar(car, car.Account);
                CarsFragment.UpdateCars();
                if (Purchased() != PurchaseOrigin.None)
                    ShowFlash();
                else
                    BaseFragment.ShowPurchase();
            }
        }
        catch (Exception e)
        {
            // Any failure during the read ends on the connection screen with Car.Connected false.
            _log.Warn(e, "reading the car failed");
            Car.Connected = false;
            BaseFragment.ShowConnection();
        }
    }

    /// <summary>
    /// A licensed car goes to the flash screen with its Wi-Fi adapter or ENET link watched, as
    /// PurchaseSuccessFragment's Continue does.
    /// </summary>
    public static void ShowFlash()
    {
        // A USB link starts no watch.
        if (_link == Link.Wifi)
            WatchWifiConnection();
        else if (_link == Link.Enet)
            WatchEnetConnection();
        BaseFragment.ShowFlash();
    }

    private static void Status(string text)
    {
        // The text is set on the UI thread, and only when the flash screen's status view exists.
        CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
        {
            if (FlashFragment.Status != null)
                FlashFragment.Status.Text = text;
        });
    }

    public static bool FlashCar(FlashOption option, bool update)
    {
        // Returns false without touching the car when there is no licence or no client.
        if (Purchased() == PurchaseOrigin.None || _client == null)
            return false;

        // The wake lock and the busy indicator are released in finally on every path after this
        // point.
        AndroidWakeLock.AcquireWakeLock();
        MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.Busy);
        try
        {
            var car = Car.Details;
            // The coding is backed up only when no backup date is set, so this runs before the
            // first flash only. Wait blocks on the upload, and a failure there goes to the catch
            // before anything is flashed.
            if (car.CodingBackup == DateTime.MinValue)
            {
                Status("Backing up the coding...");
                car.Coding = _client.ReadString(Did.Coding);
                car.CodingBackup = DateTime.Now;
                Purchases.UpdateCoding().Wait();
            }

            Status($"{(update ? "Updating the software and flashing" : "Flashing")} {option}...");
            _client.Flash((byte)option, update, FlashFragment.ProgressBar);

            // These fields change only after Flash returns without throwing.
            car.FlashMode = option;
            car.Uptodate = true;
            car.LastUpdated = DateTime.UtcNow;
            car.Save();
            Purchases.UpdatePurchase().Wait();
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                // Skips the update when the flash screen's views are gone.
                if (FlashFragment.CurrentMode == null)
                    return;
                FlashFragment.CurrentMode.Text = car.GetFlashMode();
                FlashFragment.CodingBackup.Text = car.CodingBackup.ToShortDateString();
            });
            Status($"{option} flashed.");
            return true;
        }
        catch (Exception e)
        {
            _log.Warn(e, "flash failed");
            // The message is shown in the status line, and false tells the caller the flash did
            // not complete.
            Status("Flash failed: " + e.Message);
            return false;
        }
        finally
        {
            MainActivity.SetProgressBusy(ProgressActivity.ProgressStyle.None);
            AndroidWakeLock.ReleaseWakeLock();
        }
    }

    public static void WatchWifiConnection() => Watch(() => ConnectedWifi() != null);

    public static void WatchEnetConnection() => Watch(ConnectedEnet);

    /// <summary>
    /// Checks the link every two seconds while a car is connected; a lost link shows the connection
    /// screen.
    /// </summary>
    private static void Watch(Func<bool> alive)
    {
        // Only one watch runs at a time, because the previous timer is stopped before it is
        // replaced.
        _watch?.Stop();
        var timer = _watch = new Timer(2000);
        timer.Elapsed += (s, e) =>
        {
            // Elapsed runs on a thread-pool thread. A tick that finds the car connected and
            // answering does nothing.
            if (Car.Connected && alive())
                return;
            // The timer stops on the first failed check. Only a car still marked connected is
            // switched off and sent to the connection screen, so a disconnect already handled
            // elsewhere shows no screen.
            timer.Stop();
            if (!Car.Connected)
                return;
            Car.Connected = false;
            BaseFragment.ShowConnection();
        };
        timer.Start();
    }

    private static UdsClient LicensedLink()
    {
        // The licence is checked before the client, so an unlicensed car gets
        // InvalidOperationException even while connected.
        if (Purchased() == PurchaseOrigin.None)
            throw new InvalidOperationException("This vehicle has no licence.");
        return _client ?? throw new IOException("No car is connected.");
    }

    public static List<DTC> ReadFaultCodes()
    {
        var codes = LicensedLink().ReadFaultCodes();
        Dictionary<string, string> descriptions;
        // dtc.json is read on every call as a map from code to description.
        using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open("dtc.json")))
            descriptions = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
        // A code with no entry gets an empty description.
        return codes.Select(c => new DTC(c, descriptions.TryGetValue(c, out var d) ? d : string.Empty)).ToList();
    }

    public static void ClearFaultCodes() => LicensedLink().ClearFaultCodes();
}

namespace syreFen.Droid
{
    /// <summary>
    /// Implemented by the screen fragments here, each with an empty body.
    /// </summary>
    interface IFragmentVisible
    {
        void BecameVisible();
    }

    //single screen per series
    public enum PurchaseSeries
    {
        ESeries,//series e
        FSeries//series f,g
    }
}
