/*
 * Plain holder for a device id and a memory total, starting as an empty string and 1,000,000,000;
 * the values are only stored, never computed.
 */
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    public class DeviceService : IDeviceService
    {
        string deviceId = "";
        long totalMemory = 1000000000;

        public DeviceService()
        {
        }

        public string DeviceId { get => deviceId; set => deviceId = value; }
        public long TotalMemory { get => totalMemory; set => totalMemory = value; }
    }
}
