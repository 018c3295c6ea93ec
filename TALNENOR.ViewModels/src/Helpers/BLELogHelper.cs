/*
 * Builds a bindable, timestamped Bluetooth LE log; the static members send lines to, and read the
 * log of, the IPlatformBluetoothBLEHandler resolved from the MvvmCross container.
 */
using TALNENOR.Interop.Handlers;
using MvvmCross;
using MvvmCross.ViewModels;
using System;

namespace TALNENOR.ViewModels.Helpers
{
    public class BLELogHelper : MvxNotifyPropertyChanged
    {
        private string log = string.Empty;
        public string Log
        {
            get => log;
            set => SetProperty(ref log, value);
        }

        public static void LogLine(string line)
        {
            // When no handler is registered, the line is dropped without error.
            if (Mvx.IoCProvider.TryResolve(out IPlatformBluetoothBLEHandler bleHandler))
            {
                bleHandler.AddLine(line);
            }
        }


        internal static string GetLog()
        {
            if (Mvx.IoCProvider.TryResolve(out IPlatformBluetoothBLEHandler bleHandler))
            {
                return bleHandler.Log;
            }
            return null;

        }

        public void AddLine(string line)
        {
            // Each entry looks like "14:05:09 connected" followed by a newline.
            Log += DateTime.Now.ToString("HH:mm:ss") + " " + line + "\n";
            RaisePropertyChanged(() => Log);
        }
    }
}
