using System.ComponentModel;
using System.Threading.Tasks;

namespace TALNENOR.Interop.Handlers
{
    /// <summary>
    /// Interface to implement on platform for BluetoothBle
    /// </summary>
    public interface IPlatformBluetoothBLEHandler : INotifyPropertyChanged
    {
        /// <summary>
        /// Check if bluetooth is enabled on device.
        /// </summary>
        /// <returns> True if bluetooth is enabled or false in any other case.</returns>
        Task<bool> CheckBleStatus();

        /// <summary>
        /// Try exract the mac address from scan result.
        /// </summary>
        /// <returns></returns>
        bool TryExtractMACAdress(object scanResult, out string macAdress);

        /// <summary>
        /// Lines added with AddLine collect into this text, which can be read back for display.
        /// </summary>
        string Log { get; }

        /// <summary>
        /// Appends one line to Log.
        /// </summary>
        void AddLine(string line);
    }

}
