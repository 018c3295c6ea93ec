/*
 * Answers the shared code's Bluetooth questions on Android. CheckBleStatus first asks for the
 * Bluetooth runtime permissions on newer Android versions, then reports whether an adapter exists
 * and is switched on. TryExtractMACAdress pulls the hardware address out of a BLE plugin scan
 * result. Logging comes from the BLELogHelper base and is exposed through explicit interface
 * members.
 */
using Android;
using Android.Bluetooth;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using TALNENOR.Interop.Handlers;
using TALNENOR.ViewModels.Helpers;
using Plugin.BluetoothLE;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.Content.Res;

namespace IxveVik.Droid.Handlers;

public class AndroidBluetoothBLEHandler : BLELogHelper, IPlatformBluetoothBLEHandler
{
    private void AskPermission()
    {
        // Obtain context and activity
        var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext;
        var currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        // Each permission is requested only when it is denied and no rationale is due, with
        // request codes 1 and 2. The request is not awaited, so the adapter checks below run
        // before the user answers.
        if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.BluetoothConnect) == Android.Content.PM.Permission.Denied &&
            !ActivityCompat.ShouldShowRequestPermissionRationale(currentActivity, Manifest.Permission.BluetoothConnect))
        {
            ActivityCompat.RequestPermissions(currentActivity, new[] { Manifest.Permission.BluetoothConnect }, 1);
        }

        if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.BluetoothScan) == Android.Content.PM.Permission.Denied &&
            !ActivityCompat.ShouldShowRequestPermissionRationale(currentActivity, Manifest.Permission.BluetoothScan))
        {
            ActivityCompat.RequestPermissions(currentActivity, new[] { Manifest.Permission.BluetoothScan }, 2);
        }
    }

    public async Task<bool> CheckBleStatus()
    {
        // BuildVersionCodes.S is Android 12, where connect and scan became runtime permissions.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.S) // S Version
            AskPermission();

        var device = BluetoothAdapter.DefaultAdapter;
        if (device == null)
        {
            System.Console.WriteLine("[Bluetooth] Device does not support Bluetooth");
            return false;
        }

        if (!device.IsEnabled)
        {
            System.Console.WriteLine("[Bluetooth] Bluetooth is not enabled ");
            return false;
        }

        return true;
    }

    public bool TryExtractMACAdress(object scanResult, out string macAdress)
    {
        System.Console.WriteLine("[Bluetooth] Trying to extract MAC address");
        macAdress = null;
        // Any other object, or a result whose native device is not a BluetoothDevice, yields false
        // with a null address.
        if (scanResult is IScanResult scanResultAdapter)
        {

            if (scanResultAdapter.Device?.NativeDevice is not BluetoothDevice bluetoothDevice)
                return false;

            macAdress = bluetoothDevice.Address;
            System.Console.WriteLine("[Bluetooth] MAC address found " + macAdress);

            return true;

        }
        System.Console.WriteLine("[Bluetooth] Failed to get MAC address");
        return false;
    }

    void IPlatformBluetoothBLEHandler.AddLine(string line) => AddLine(line);

    string IPlatformBluetoothBLEHandler.Log => Log;
}
