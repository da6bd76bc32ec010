/*
 * Shows a notification built from a header and a message.
 */
using System;

namespace vStock.Common.Services
{
    public interface INotificationService
    {
        void CreateNotification(String header, String message);
    }
}
