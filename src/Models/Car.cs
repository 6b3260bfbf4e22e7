/*
 * Holds a car's identity, coding and flash settings; Save stores it through Cars.SaveCar and
 * TransferActive copies part of it onto Operation.Car.Details.
 */
using nordaNo.Models;
using static Operation;
using System;
using System.Collections.Generic;

namespace syreFen.Models
{
    public class Car
    {
        public string VIN { get; set; } = string.Empty;
        public string Variant { get; set; } = String.Empty;
        public string ZB { get; set; } = String.Empty;
        public List<string> XWE { get; set; } = new List<string>();
        public bool Provision { get; set; } = false;
        public int SGBD { get; set; } = 0;
        public CompatibilityCheck Compatibility { get; set; } = null;
        public FlashOption FlashMode { get; set; } = FlashOption.AWD;
        public bool Uptodate { get; set; } = false;
        public bool Account { get; set; } = false;
        public DateTime CodingBackup { get; set; } = DateTime.MinValue;
        public string Coding { get; set; } = string.Empty;
        public string Fingerprint { get; set; } = string.Empty;
        public string PartNo { get; set; } = string.Empty;
        public string SerialNo { get; set; } = string.Empty;
        public DateTime LastUpdated { get; set; } = DateTime.MinValue;

        public string GetFlashMode()
        {
            // None maps to an empty string; any other value is returned as its enum name, e.g.
            // FlashOption.AWD gives "AWD".
            if (FlashMode == FlashOption.None) { return string.Empty; }
            return Enum.GetName(typeof(FlashOption), FlashMode);
        }

        public void Save(bool account = false)
        {
            // The car is saved as an account car when either the argument or the Account property
            // is true.
            Cars.SaveCar(this, account || Account);
        }

        public void TransferActive()
        {
            // Only Variant, SGBD, Compatibility, FlashMode, CodingBackup, Coding and LastUpdated
            // are copied; VIN, ZB, XWE and the other fields of the active car keep their values.
            var car = Operation.Car.Details;
            car.Variant = Variant;
            car.SGBD = SGBD;
            car.Compatibility = Compatibility;
            car.FlashMode = FlashMode;
            car.CodingBackup = CodingBackup;
            car.Coding = Coding;
            car.LastUpdated = LastUpdated;
        }
    }
}
