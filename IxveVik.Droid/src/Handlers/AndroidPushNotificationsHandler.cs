/*
 * Android side of the push-notification handler: Subscribe completes with true from a thread-pool
 * task, and Unsubscribe does nothing.
 */
using System;
using System.Threading.Tasks;
using TALNENOR.Interop.Handlers;

namespace IxveVik.Droid.Handlers;

public class AndroidPushNotificationsHandler : IPushNotificationsHandler
{
    public async Task<bool> Subscribe()
        => await Task.Run(() => true);

    public void Unsubscribe()
    {
    }

    public string GetFCMToken()
    {
        return "";
    }
}
