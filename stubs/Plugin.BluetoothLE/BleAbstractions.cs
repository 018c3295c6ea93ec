// Stand-in for the Plugin.BluetoothLE package: the types and members the app calls, written from its callers.
// CrossBleAdapter.Current is a simulated adapter (SimulatedAdapter.cs) that reaches a simulated station (SimulatedStation.cs).
using System;
using System.Reactive.Linq;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, PoweredOff, PoweredOn }

    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; } = new SimulatedAdapter();
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        bool IsScanning { get; }
        /// <summary>Emits the current status on subscription, then every change.</summary>
        IObservable<AdapterStatus> WhenStatusChanged();
        /// <summary>Emits a result for each advertisement seen until the subscription is disposed or StopScan is called.</summary>
        IObservable<IScanResult> Scan();
        void StopScan();
        void SetAdapterState(bool enable);
    }

    public interface IScanResult
    {
        IDevice Device { get; }
    }

    public interface IDevice
    {
        string Name { get; }
        /// <summary>The platform's own device object; here the SimulatedStation.</summary>
        object NativeDevice { get; }
        /// <summary>Starts the link and returns at once; the characteristics are discovered once it is up.</summary>
        void Connect();
        void CancelConnection();
        /// <summary>Emits each characteristic every time the link comes up (at once if it already is).</summary>
        IObservable<IGattCharacteristic> WhenAnyCharacteristicDiscovered();
    }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        /// <summary>Last value written or notified.</summary>
        byte[] Value { get; }
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
        IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationsIfAvailable);
        /// <summary>Cold: the bytes are sent when subscribed.</summary>
        IObservable<CharacteristicGattResult> Write(byte[] value);
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }

    public static class BleExtensions
    {
        /// <summary>The adapter can be switched on and off by the app (as on Android).</summary>
        public static bool CanControlAdapterState(this IAdapter adapter) => adapter != null;

        public static IObservable<IAdapter> WhenReady(this IAdapter adapter) =>
            adapter.WhenStatusChanged().Where(s => s == AdapterStatus.PoweredOn).Select(_ => adapter);

        public static bool IsConnected(this IDevice device) => device is SimulatedDevice d && d.IsLinked;
    }
}
