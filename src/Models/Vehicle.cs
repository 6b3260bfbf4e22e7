/*
 * Holds the VehicleSeries enum, which has two series and a None value.
 */
using nordaNo.Models;

namespace syreFen.Models
{
    public class Vehicle
    {
        public enum VehicleSeries { ESeries, FSeries, None };
    }
}
