using System;

namespace Oblatix.ManicTime.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
        /// <summary>
        /// The id of the environment (device) that the program runs on.
        /// </summary>
        string GetEnvironmentId();
    }

    /// <summary>
    /// Reads the device's information from the system: its environment id is the machine name.
    /// </summary>
    public class DeviceInfoReader : IDeviceInfoReader
    {
        public string GetEnvironmentId()
        {
            return Environment.MachineName;
        }
    }
}
