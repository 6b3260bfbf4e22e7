/*
 * Decodes a 17-character VIN into vehicle details: positions 4-7 select a row from a fixed type
 * table and position 10 gives the model year. Unknown types or bad input give a VinData with empty
 * strings, zero numbers and RWD. Vin decodes once and exposes the stored fields, and Strings.MD5
 * returns the lowercase hex MD5 digest of a string's UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace nordaNo.Tools
{
    public class VinData
    {
        public enum VehicleDrivetrain { RWD, xDrive }

        public int Year;
        public int HP;
        public VehicleDrivetrain Drivetrain;
        public string Model = "", Series = "", Body = "", Engine = "", Transmission = "", Region = "", DriverSide = "";

        /// <summary>
        /// Year letters in order from 1980, with I, O, Q, U, Z and 0 left out, so each index is an
        /// offset into a 30-year cycle.
        /// </summary>
        private const string YearCodes = "ABCDEFGHJKLMNPRSTVWXY123456789";

        // BMW type code (VIN positions 4-7): model, series, body, engine, HP, transmission, region, driver side, drivetrain
        private static readonly Dictionary<string, VinData> Types = new Dictionary<string, VinData>
        {
            ["PM73"] = Make("335i", "E90", "Sedan", "N54", 306, "Automatic", "Europe", "LHD", VehicleDrivetrain.RWD),
            ["PN53"] = Make("335i", "E92", "Coupe", "N54", 306, "Manual", "USA", "LHD", VehicleDrivetrain.RWD),
            ["PU93"] = Make("335i", "E91", "Touring", "N55", 306, "Automatic", "Europe", "LHD", VehicleDrivetrain.RWD),
            ["PX53"] = Make("335i xDrive", "E90", "Sedan", "N55", 306, "Automatic", "USA", "LHD", VehicleDrivetrain.xDrive),
            ["UC73"] = Make("135i", "E82", "Coupe", "N55", 306, "Manual", "Europe", "RHD", VehicleDrivetrain.RWD),
            ["3A51"] = Make("328i", "F30", "Sedan", "N20", 245, "Automatic", "Europe", "LHD", VehicleDrivetrain.RWD),
            ["3B91"] = Make("335i", "F30", "Sedan", "N55", 306, "Automatic", "USA", "LHD", VehicleDrivetrain.RWD),
            ["8B71"] = Make("340i", "F30", "Sedan", "B58", 326, "Automatic", "Europe", "LHD", VehicleDrivetrain.xDrive),
            ["4D51"] = Make("M235i", "F22", "Coupe", "N55", 326, "Manual", "Europe", "RHD", VehicleDrivetrain.RWD),
            ["4J31"] = Make("440i", "F36", "Gran Coupe", "B58", 326, "Automatic", "USA", "LHD", VehicleDrivetrain.xDrive),
            ["5R11"] = Make("330i", "G20", "Sedan", "B48", 258, "Automatic", "Europe", "LHD", VehicleDrivetrain.RWD),
        };

        private static VinData Make(string model, string series, string body, string engine, int hp, string transmission, string region, string side, VehicleDrivetrain drivetrain)
        {
            return new VinData { Model = model, Series = series, Body = body, Engine = engine, HP = hp, Transmission = transmission, Region = region, DriverSide = side, Drivetrain = drivetrain };
        }

        public static VinData Decode(string vin)
        {
            // Null or a wrong length returns defaults instead of throwing.
            if (vin == null || vin.Length != 17)
            {
                return new VinData();
            }
            vin = vin.ToUpperInvariant();
            // Substring(3, 4) is positions 4-7; the table entry is cloned so that setting Year on
            // the result leaves the shared entry unchanged.
            var data = Types.TryGetValue(vin.Substring(3, 4), out var type) ? (VinData)type.MemberwiseClone() : new VinData();
            // A character outside YearCodes leaves Year at 0.
            int index = YearCodes.IndexOf(vin[9]);
            if (index >= 0)
            {
                int year = 1980 + index;
                // Moves forward by whole 30-year cycles while the result stays at most one year
                // ahead of today, so 'E' (index 4) starts at 1984 and becomes 2014 when the
                // current year is 2013 through 2042.
                while (year + 30 <= DateTime.Now.Year + 1)
                {
                    year += 30;
                }
                data.Year = year;
            }
            return data;
        }
    }

    public class Vin
    {
        /// <summary>
        /// Fields of an undecodable VIN are empty strings, never null.
        /// </summary>
        public Vin(string vin)
        {
            Decoded = VinData.Decode(vin);
        }

        public VinData Decoded { get; }
        public string GetVehicleModel() => Decoded.Model;
        public string GetVehicleSeries() => Decoded.Series;
        public string GetVehicleBody() => Decoded.Body;
        public string GetVehicleEngine() => Decoded.Engine;
        public string GetVehicleTransmissionType() => Decoded.Transmission;
        public string GetVehicleRegion() => Decoded.Region;
        public string GetVehicleDriverSide() => Decoded.DriverSide;
    }

    public static class Strings
    {
        /// <summary>
        /// A null value throws ArgumentNullException from GetBytes.
        /// </summary>
        public static string MD5(string value)
        {
            return Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}
