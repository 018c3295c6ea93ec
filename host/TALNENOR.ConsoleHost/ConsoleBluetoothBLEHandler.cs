// Stand-in for the phone's Bluetooth adapter (the Android host's platform handler): the adapter is
// on, and the MAC address is that of the simulated station found by the scan.
using Plugin.BluetoothLE;
using System.Threading.Tasks;
using TALNENOR.Interop.Handlers;
using TALNENOR.ViewModels.Helpers;

namespace TALNENOR.ConsoleHost
{
    public class ConsoleBluetoothBLEHandler : BLELogHelper, IPlatformBluetoothBLEHandler
    {
        public Task<bool> CheckBleStatus() => Task.FromResult(true);

        public bool TryExtractMACAdress(object scanResult, out string macAdress)
        {
            macAdress = ((scanResult as IScanResult)?.Device?.NativeDevice as SimulatedStation)?.Address;
            return macAdress != null;
        }

        void IPlatformBluetoothBLEHandler.AddLine(string line) => AddLine(line);

        string IPlatformBluetoothBLEHandler.Log => Log;
    }
}
