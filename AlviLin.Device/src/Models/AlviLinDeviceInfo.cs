/*
 * Holds a snapshot of the device's state: whether it is online, its battery charge and charging
 * state, and text that identifies its model, maker, name and operating system.
 */
using System;

namespace AlviLin.Device.Models
{
    public class AlviLinDeviceInfo
    {
        public bool IsOnline { get; set; }
        public Int64 BatteryChargePercentage { get; set; }
        public bool IsCharging { get; set; }
        public string DeviceModel { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceName { get; set; }
        public string OSVersion { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
    }
}
