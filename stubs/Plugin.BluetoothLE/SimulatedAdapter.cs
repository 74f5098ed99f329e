// Stand-in for Plugin.BluetoothLE (the BLE radio, not rebuilt): CrossBleAdapter.Current, a radio that finds
// the devices registered on it with CrossBleAdapter.Simulated.Add. A scan reports one advertisement per
// AdvertisingInterval, taking the devices in turn; a device advertises while it is not connected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Plugin.BluetoothLE
{
    public static class CrossBleAdapter
    {
        /// <summary>The simulated radio behind Current, where a host or test registers its devices.</summary>
        public static SimulatedAdapter Simulated { get; } = new SimulatedAdapter();

        public static IAdapter Current => Simulated;
    }

    public sealed class SimulatedAdapter : IAdapter
    {
        private readonly List<SimulatedDevice> devices = new List<SimulatedDevice>();
        private readonly BehaviorSubject<AdapterStatus> status = new BehaviorSubject<AdapterStatus>(AdapterStatus.PoweredOn);
        private readonly Subject<Unit> stop = new Subject<Unit>();
        private int scans;

        public TimeSpan AdvertisingInterval { get; } = TimeSpan.FromMilliseconds(250);

        public void Add(SimulatedDevice device)
        {
            lock (devices)
                devices.Add(device);
        }

        public void Remove(SimulatedDevice device)
        {
            lock (devices)
                devices.Remove(device);
        }

        /// <summary>Settable: the host switches the radio on when the app enables Bluetooth.</summary>
        public AdapterStatus Status
        {
            get => status.Value;
            set => status.OnNext(value);
        }

        public bool IsScanning => scans > 0;

        /// <summary>The current status, then each change.</summary>
        public IObservable<AdapterStatus> WhenStatusChanged() => status.DistinctUntilChanged();

        public IObservable<IScanResult> Scan(ScanConfig config = null)
        {
            return Observable.Defer(() =>
            {
                Interlocked.Increment(ref scans);
                return Observable.Interval(AdvertisingInterval)
                    .Select(_ => Advertising(config))
                    .Where(found => found.Length > 0)
                    .Select((found, i) => found[i % found.Length].Advertise())
                    .TakeUntil(stop)
                    .Finally(() => Interlocked.Decrement(ref scans));
            });
        }

        public IObservable<IScanResult> ScanExtra(ScanConfig config = null, bool restart = false) => Scan(config);

        /// <summary>Ends every running scan.</summary>
        public void StopScan() => stop.OnNext(Unit.Default);

        public IObservable<IEnumerable<IDevice>> GetConnectedDevices()
        {
            return Observable.Defer(() => Observable.Return<IEnumerable<IDevice>>(Registered().Where(d => d.IsConnected()).ToArray()));
        }

        private SimulatedDevice[] Registered()
        {
            lock (devices)
                return devices.ToArray();
        }

        private SimulatedDevice[] Advertising(ScanConfig config)
        {
            if (Status != AdapterStatus.PoweredOn)
                return new SimulatedDevice[0];
            return Registered().Where(d => !d.IsConnected()
                && (config?.ServiceUuids == null || config.ServiceUuids.Count == 0 || config.ServiceUuids.Contains(d.ServiceUuid))).ToArray();
        }
    }
}
