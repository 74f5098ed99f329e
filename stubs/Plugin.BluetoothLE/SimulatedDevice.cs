// Stand-in for Plugin.BluetoothLE (the BLE radio, not rebuilt): a peripheral on the simulated radio. It
// advertises its name with an RSSI and offers one service with a notify and a write characteristic. Each
// write goes to its Answer function; the bytes that returns come back as one notification.
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Plugin.BluetoothLE
{
    public sealed class SimulatedDevice : IDevice
    {
        private readonly BehaviorSubject<ConnectionStatus> status = new BehaviorSubject<ConnectionStatus>(ConnectionStatus.Disconnected);
        private readonly Service service;

        /// <param name="answer">The reply to the bytes written, or null for none.</param>
        public SimulatedDevice(string name, int rssi, Guid serviceUuid, Guid notifyUuid, Guid writeUuid, Func<byte[], byte[]> answer)
        {
            Name = name;
            Rssi = rssi;
            Answer = answer;
            service = new Service(this, serviceUuid, notifyUuid, writeUuid);
        }

        public string Name { get; }
        public Guid Uuid { get; } = Guid.NewGuid();
        public int Rssi { get; }
        public Guid ServiceUuid => service.Uuid;
        public Func<byte[], byte[]> Answer { get; }
        public ConnectionStatus Status => status.Value;

        public IObservable<ConnectionStatus> WhenStatusChanged() => status.DistinctUntilChanged();

        public IObservable<IDevice> ConnectWait()
        {
            return Observable.Defer(() =>
            {
                status.OnNext(ConnectionStatus.Connected);
                return Observable.Return<IDevice>(this);
            });
        }

        /// <summary>Drops the link (as the phone or an out-of-range device would); notifications stop.</summary>
        public void CancelConnection()
        {
            if (IsDisconnected())
                return;
            status.OnNext(ConnectionStatus.Disconnecting);
            service.Notify.IsNotifying = false;
            status.OnNext(ConnectionStatus.Disconnected);
        }

        public bool IsConnected() => Status == ConnectionStatus.Connected;
        public bool IsDisconnected() => Status == ConnectionStatus.Disconnected;

        public IObservable<IDevice> WhenDisconnected() => status.Where(s => s == ConnectionStatus.Disconnected).Select(_ => (IDevice)this);

        public IObservable<IGattService> GetKnownService(Guid serviceUuid)
        {
            return Observable.Defer(() => !IsConnected()
                ? Observable.Throw<IGattService>(new InvalidOperationException("Device is not connected"))
                : serviceUuid == service.Uuid ? Observable.Return<IGattService>(service) : Observable.Empty<IGattService>());
        }

        public IObservable<GattResult> WriteCharacteristic(Guid serviceUuid, Guid characteristicUuid, byte[] data)
        {
            return GetKnownService(serviceUuid).SelectMany(s => s.DiscoverCharacteristics())
                .Where(c => c.Uuid == characteristicUuid).Take(1).SelectMany(c => c.Write(data));
        }

        internal IScanResult Advertise() => new ScanResult { Device = this, Rssi = Rssi, AdvertisementData = new Advertisement { LocalName = Name } };

        private void Receive(byte[] data)
        {
            byte[] reply = Answer(data);
            if (reply != null && service.Notify.IsNotifying)
                service.Notify.Notifications.OnNext(new GattResult(service.Notify, reply));
        }

        private sealed class ScanResult : IScanResult
        {
            public IDevice Device { get; set; }
            public int Rssi { get; set; }
            public IAdvertisementData AdvertisementData { get; set; }
        }

        private sealed class Advertisement : IAdvertisementData
        {
            public string LocalName { get; set; }
        }

        private sealed class Service : IGattService
        {
            public readonly Characteristic Notify, Write;

            public Service(SimulatedDevice device, Guid uuid, Guid notifyUuid, Guid writeUuid)
            {
                Device = device;
                Uuid = uuid;
                Notify = new Characteristic(this, notifyUuid, false);
                Write = new Characteristic(this, writeUuid, true);
            }

            public Guid Uuid { get; }
            public IDevice Device { get; }

            public IObservable<IGattCharacteristic> DiscoverCharacteristics() => new IGattCharacteristic[] { Notify, Write }.ToObservable();
        }

        private sealed class Characteristic : IGattCharacteristic
        {
            private readonly bool writable;
            public readonly Subject<GattResult> Notifications = new Subject<GattResult>();

            public Characteristic(Service service, Guid uuid, bool writable)
            {
                Service = service;
                Uuid = uuid;
                this.writable = writable;
            }

            public Guid Uuid { get; }
            public IGattService Service { get; }
            public bool IsNotifying { get; set; }

            public bool CanWrite() => writable;
            /// <summary>
            /// Both write kinds follow one flag in this stub, while a real characteristic reports
            /// each from its own properties.
            /// </summary>
            public bool CanWriteWithResponse() => writable;
            public bool CanWriteWithoutResponse() => writable;

            /// <summary>
            /// A write with response goes the same way as one without, and nothing waits for the
            /// device to acknowledge it.
            /// </summary>
            public IObservable<GattResult> Write(byte[] data) => WriteWithoutResponse(data);

            public IObservable<GattResult> WriteWithoutResponse(byte[] data)
            {
                var device = (SimulatedDevice)Service.Device;
                return Observable.Start(() =>
                {
                    if (!writable || !device.IsConnected())
                        throw new InvalidOperationException("Characteristic cannot be written");
                    device.Receive(data);
                    return new GattResult(this, data);
                });
            }

            /// <summary>
            /// useIndicationsIfAvailable is ignored; the plugin uses indications when the flag is
            /// set and the characteristic has them.
            /// </summary>
            public IObservable<GattResult> EnableNotifications(bool useIndicationsIfAvailable = false) => Notifying(true);

            public IObservable<GattResult> DisableNotifications() => Notifying(false);

            public IObservable<GattResult> WhenNotificationReceived() => Notifications;

            private IObservable<GattResult> Notifying(bool on)
            {
                return Observable.Defer(() =>
                {
                    IsNotifying = on;
                    return Observable.Return(new GattResult(this, null));
                });
            }
        }
    }
}
