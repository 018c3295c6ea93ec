// Device stand-in (not a radio): a simulated Bluetooth LE adapter, powered on, whose scans see the
// SimulatedStation placed in range, and the simulated link, device and GATT characteristics of that station.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// Simulates a powered-on adapter. While a scan is subscribed, it reports
    /// SimulatedStation.InRange every AdvertisingInterval, after a first 50 ms, unless that
    /// station's device is already linked. Switching the adapter off completes every scan and drops
    /// the link. Connect posts the link-up to the station after ConnectDelay and then publishes the
    /// notify and write characteristics. Write hands the copied bytes to the station, and Notify
    /// pushes chunks to notification subscribers only while the link is up and notifications are
    /// on.
    /// </summary>
    public class SimulatedAdapter : IAdapter
    {
        /// <summary>Time between two advertisements of the station during a scan.</summary>
        public static TimeSpan AdvertisingInterval = TimeSpan.FromMilliseconds(250);

        readonly BehaviorSubject<AdapterStatus> status = new BehaviorSubject<AdapterStatus>(AdapterStatus.PoweredOn);
        readonly List<IObserver<IScanResult>> scans = new List<IObserver<IScanResult>>();

        public AdapterStatus Status => status.Value;

        public bool IsScanning { get { lock (scans) return scans.Count > 0; } }

        public IObservable<AdapterStatus> WhenStatusChanged() => status.DistinctUntilChanged();

        public void SetAdapterState(bool enable)
        {
            if (!enable)
            {
                StopScan();
                SimulatedStation.InRange?.Device.CancelConnection();
            }
            status.OnNext(enable ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff);
        }

        public IObservable<IScanResult> Scan() => Observable.Create<IScanResult>(observer =>
        {
            if (Status != AdapterStatus.PoweredOn)
            {
                observer.OnError(new InvalidOperationException("Bluetooth adapter is " + Status));
                return Disposable.Empty;
            }
            lock (scans) scans.Add(observer);
            var adverts = Observable.Timer(TimeSpan.FromMilliseconds(50), AdvertisingInterval).Subscribe(_ =>
            {
                var station = SimulatedStation.InRange;
                if (station != null && !station.Device.IsLinked) // a linked peripheral stops advertising
                    observer.OnNext(new ScanResult(station.Device));
            });
            return Disposable.Create(() =>
            {
                adverts.Dispose();
                lock (scans) scans.Remove(observer);
            });
        });

        public void StopScan()
        {
            IObserver<IScanResult>[] active;
            lock (scans) active = scans.ToArray();
            foreach (var observer in active) observer.OnCompleted(); // completion disposes the scan
        }

        class ScanResult : IScanResult
        {
            public ScanResult(IDevice device) { Device = device; }
            public IDevice Device { get; }
        }
    }

    /// <summary>The station seen as a BLE peripheral: a link and a serial-like GATT service of two characteristics.</summary>
    public class SimulatedDevice : IDevice
    {
        public static readonly Guid NotifyUuid = Guid.Parse("49535343-1E4D-4BD9-BA61-23C647249616");
        public static readonly Guid WriteUuid = Guid.Parse("49535343-8841-43F4-A8D4-ECBE34729BB3");
        /// <summary>Time for the link to come up and the services to be discovered.</summary>
        public static TimeSpan ConnectDelay = TimeSpan.FromMilliseconds(150);

        readonly Subject<IGattCharacteristic> discovered = new Subject<IGattCharacteristic>();
        readonly SimulatedCharacteristic[] characteristics;
        bool wanted;

        internal SimulatedDevice(SimulatedStation station)
        {
            Station = station;
            NotifyCharacteristic = new SimulatedCharacteristic(this, NotifyUuid, false, true);
            characteristics = new[] { NotifyCharacteristic, new SimulatedCharacteristic(this, WriteUuid, true, false) };
        }

        internal SimulatedStation Station { get; }
        internal SimulatedCharacteristic NotifyCharacteristic { get; }
        public bool IsLinked { get; private set; }
        public string Name => Station.Name;
        public object NativeDevice => Station;

        public void Connect()
        {
            wanted = true;
            Station.Post(ConnectDelay, () =>
            {
                if (!wanted || IsLinked || SimulatedStation.InRange != Station || CrossBleAdapter.Current.Status != AdapterStatus.PoweredOn)
                    return; // out of range or radio off: the link never comes up
                IsLinked = true;
                Station.ResetLink();
                foreach (var c in characteristics) discovered.OnNext(c);
            });
        }

        public void CancelConnection()
        {
            wanted = false;
            if (!IsLinked) return;
            IsLinked = false;
            Station.Post(TimeSpan.Zero, Station.ResetLink);
        }

        public IObservable<IGattCharacteristic> WhenAnyCharacteristicDiscovered() =>
            Observable.Defer(() => IsLinked ? discovered.StartWith(characteristics) : discovered.AsObservable());
    }

    public class SimulatedCharacteristic : IGattCharacteristic
    {
        readonly SimulatedDevice device;
        readonly bool canWrite, canNotify;
        readonly Subject<CharacteristicGattResult> notifications = new Subject<CharacteristicGattResult>();
        bool notifying;

        internal SimulatedCharacteristic(SimulatedDevice device, Guid uuid, bool canWrite, bool canNotify)
        {
            this.device = device;
            Uuid = uuid;
            this.canWrite = canWrite;
            this.canNotify = canNotify;
        }

        public Guid Uuid { get; }
        public byte[] Value { get; private set; }

        public IObservable<CharacteristicGattResult> WhenNotificationReceived() => notifications.AsObservable();

        public IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationsIfAvailable) =>
            Observable.Create<CharacteristicGattResult>(observer =>
            {
                if (!canNotify) observer.OnError(new InvalidOperationException($"Characteristic {Uuid} cannot notify"));
                else if (!device.IsLinked) observer.OnError(new InvalidOperationException("Device is not connected"));
                else
                {
                    notifying = true; // the station keeps this across links (bonded)
                    observer.OnNext(new CharacteristicGattResult(this, null));
                    observer.OnCompleted();
                }
                return Disposable.Empty;
            });

        public IObservable<CharacteristicGattResult> Write(byte[] value) =>
            Observable.Create<CharacteristicGattResult>(observer =>
            {
                if (!canWrite) observer.OnError(new InvalidOperationException($"Characteristic {Uuid} cannot be written"));
                else if (!device.IsLinked) observer.OnError(new InvalidOperationException("Device is not connected"));
                else
                {
                    Value = value.ToArray();
                    device.Station.Receive(Value);
                    observer.OnNext(new CharacteristicGattResult(this, value));
                    observer.OnCompleted();
                }
                return Disposable.Empty;
            });

        /// <summary>Sends one notification (at most one MTU of bytes) if the link is up and notifications are on.</summary>
        internal void Notify(byte[] chunk)
        {
            if (!device.IsLinked || !notifying) return;
            Value = chunk;
            notifications.OnNext(new CharacteristicGattResult(this, chunk));
        }
    }
}
