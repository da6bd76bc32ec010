/*
 * Exposes device facts such as memory, id, app version and network state, plus UI actions: closing
 * the app, ad dialogs and toasts.
 */
using System;
using System.Threading.Tasks;

namespace vStock.Common.Services
{
    public interface IAndroidServices
    {
        Int64 TotalMemory();

        String DeviceId();

        Int32 AppVersion();

        Task CloseApp();

        void ShowAdDialog();

        bool IsNetworkAvailable();

        void ShowToast(String testo, bool longLength);
    }
}
