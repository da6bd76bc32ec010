using System;

namespace vStock.Common.Services
{
    /// <summary>
    /// Interfaccia dedicata ai metodi fun dalle diverse piattaforme
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// Both properties are settable, so each platform fills them in itself.
        /// </summary>
        String DeviceId { get; set; }
        Int64 TotalMemory { get; set; }
    }
}
