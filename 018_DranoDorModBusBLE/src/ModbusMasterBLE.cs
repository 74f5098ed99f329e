/*
 * Carries Modbus frames over a BLE GATT link. Send empties the receive queue and writes the base
 * class send buffer to the write characteristic. A notification subscription appends every byte
 * the device reports to a concurrent queue, and ReceiveByte takes bytes from that queue one at a
 * time. GetCharacteristics must succeed while Connected is true before RegisterAndNotify can
 * subscribe, and WriteAsync calls RegisterAndNotify itself when notifications are not active. A
 * lost link found during a write is reported through DeviceDisconnected and DisconnectSubject.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Plugin.BluetoothLE;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reactive;
using System.Runtime.CompilerServices;
using NLog;
using System.Reactive.Threading.Tasks;
using DranoDor.BluetoothLE;
using System.Runtime.InteropServices;

namespace DranoDor.ModBusBLE
{
    public sealed class ModbusMasterBLE : DranoDor.ModbusBase.ModbusMaster
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The notification callback fills this queue and ReceiveByte drains it, so a
        /// ConcurrentQueue lets both sides use it without a lock; Send also empties it before each
        /// request.
        /// </summary>
        private ConcurrentQueue<byte> _receivedData;
        
        /// <summary>
        /// GetCharacteristics looks up the service by SERVICE_ID, and the notify and write
        /// characteristics are then picked from the discovered set by the Uuids below.
        /// </summary>
        public static Guid SERVICE_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cb7");
        public static Guid CHARACTERISTIC_NOTIFY_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cb8");
        public static Guid CHARACTERISTIC_WRITE_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cba");
        public static Guid CHARACTERISTIC_FLOW_CONTROL_ID = new Guid("0783b03e-8535-b5a0-7140-a304d2495cb9");

        /// <summary>
        /// Raised by OnDisconnected, which CallToWrite calls when the device reports that it is no
        /// longer connected.
        /// </summary>
        public event EventHandler DeviceDisconnected;

        /// <summary>The device id each time the link is found lost (see OnDisconnected).</summary>
        public System.Reactive.Subjects.Subject<string> DisconnectSubject { get; } = new System.Reactive.Subjects.Subject<string>();

        /// <summary>
        /// Null until RegisterAndNotify subscribes; disposing it runs the Finally step that asks
        /// the device to disable notifications.
        /// </summary>
        private IDisposable _notifySub;

        /// <summary>
        /// Cached by GetCharacteristics and read by IsNotifying, RegisterAndNotify and WriteAsync.
        /// </summary>
        private IEnumerable<IGattCharacteristic> _characteristics;
        private IGattCharacteristic _notifyChar;

        public Guid DeviceID { get; set; }

        public IDevice NativeDevice { get; private set; }

        /// <summary>
        /// Stores the given device and takes DeviceID from its Uuid; only this constructor sets
        /// interframe_delay to 50.
        /// </summary>
        public ModbusMasterBLE(IDevice bleDevice, bool encrpytionActivated = false)
        {
            _receivedData = new ConcurrentQueue<byte>();
            
            NativeDevice = bleDevice;
            DeviceID = bleDevice.Uuid;

            logger.Debug("NativeDevice Instantiated");

            connection_type = ElbeVex.ModbusConnection.ConnectionType.BLE_TCP_IP;
            interframe_delay = 50;
            if (encrpytionActivated)
            {
                encrypted = true;
            }
        }

        /// <summary>
        /// NativeDevice stays null here and is resolved from DeviceID through BluetoothLEManager in
        /// GetStatusChangedAsync or GetCharacteristics.
        /// </summary>
        public ModbusMasterBLE(Guid deviceId, bool encrpytionActivated = false)
        {
            _receivedData = new ConcurrentQueue<byte>();

            DeviceID = deviceId;

            logger.Debug("NativeDevice Instantiated");

            connection_type = ElbeVex.ModbusConnection.ConnectionType.BLE_TCP_IP;
            if (encrpytionActivated)
            {
                encrypted = true;
            }
        }


        /// <summary>
        /// Only sets the connected flag; no BLE call is made here, and GetCharacteristics relies on
        /// this flag.
        /// </summary>
        public override void Connect()
        {
            try
            {
                connected = true;
            }
            catch (Exception)
            {
                logger.Debug("Exception when connecting to device");
            }
        }

        /// <summary>
        /// Returns the next byte as a value from 0 to 255, or -1 when nothing is queued, so an
        /// empty queue is not mistaken for a zero byte.
        /// </summary>
        protected override int ReceiveByte()
        {
            if (ReceivedData.IsEmpty || ReceivedData.Count() == 0)
            {
                return -1;
            }

            try
            {
                // TryDequeue can still fail if another consumer takes the last byte after the
                // emptiness check, and that case also yields -1.
                if (ReceivedData.TryDequeue(out byte data))
                {
                    return data;
                }
                else
                {
                    return -1;
                }
            }
            #pragma warning disable RCS1075
            catch (Exception ex)
            #pragma warning restore RCS1075
            {
                logger.Warn(ex, "Exception while Receiving Data");
                return -1;
            }
        }

        /// <summary>
        /// The setter ignores null, so ReceivedData is never null for ReceiveByte, Send or the
        /// notification callback.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentQueue<byte> ReceivedData
        {
            get
            {
                return _receivedData;
            }
            set
            {
                if (value != null)
                {
                    _receivedData = value;
                }
            }
        }

        public System.Threading.Tasks.TaskStatus NotifyTaskStatus { get; private set; }

        /// <summary>
        /// Returns true only when a subscription exists and the cached notify characteristic
        /// reports IsNotifying.
        /// </summary>
        public Boolean IsNotifying()
        {
            if (_notifySub == null)
            {
                return false;
            }

            IGattCharacteristic characteristic = _characteristics.Where(x => x.Uuid == CHARACTERISTIC_NOTIFY_ID).FirstOrDefault();

            if (characteristic == null)
            {
                return false;
            }

            return characteristic.IsNotifying;
        }

        /// <summary>
        /// Resolves NativeDevice from DeviceID on the first call and keeps it for later calls.
        /// </summary>
        public async Task<IObservable<Plugin.BluetoothLE.ConnectionStatus>>GetStatusChangedAsync()
        {
            if (NativeDevice != null)
            {
                return NativeDevice.WhenStatusChanged();
            } else
            {
                NativeDevice = await BluetoothLEManager.Instance.GetDevice(this.DeviceID);
                return NativeDevice.WhenStatusChanged();
            }
        }

        public Guid GetGuid()
        {
            _ = DeviceID;
            return DeviceID;
        }

        /// <summary>
        /// Returns null after logging when not connected; otherwise it caches the discovered
        /// characteristics in _characteristics and returns them.
        /// </summary>
        public async Task<IEnumerable<IGattCharacteristic>> GetCharacteristics(TimeSpan? timeout = null)
        {
            TimeSpan to = timeout ?? TimeSpan.FromSeconds(15); // own default in case you don't supply one
            if (Connected)
            {
                if (NativeDevice == null)
                {
                    NativeDevice = await BluetoothLEManager.Instance.GetDevice(DeviceID);
                }

                // The service lookup and characteristic discovery each get the same timeout; a
                // timeout surfaces as an exception to the caller. Only the first three
                // characteristics reported are kept, and the write and notify ones are later
                // looked up by Uuid from that set.
                _characteristics = await (await NativeDevice.GetKnownService(SERVICE_ID)
                    .Timeout(to)
                    .Take(1)
                    .ToTask())
                    .DiscoverCharacteristics()
                    .Take(3)
                    .Timeout(to)
                    .ToList().ToTask();

                return _characteristics;
            }
            else
            {
                logger.Error("ERROR Device is not Connected-> Can't get Characteristics ");
                logger.Error("FATAL ERROR: NO CHARACTERISTICS OR SERVICE NOT FOUND");
                return null;
            }
        }

        /// <summary>
        /// Requires GetCharacteristics to have filled _characteristics; it returns early without
        /// subscribing when that set is null.
        /// </summary>
        public void RegisterAndNotify()
        {
            logger.Debug("Register And Notify  started");
            try
            {
                // Disposing the earlier subscription first prevents two subscriptions from each
                // enqueueing the same incoming bytes.
                if (_notifySub != null)
                {
                    _notifySub.Dispose();
                }

                if (_characteristics == null)
                {
                    logger.Debug("Characteristics are null, can't Register And Notify");
                    return;
                }

                _notifyChar = _characteristics.Where(x => x.Uuid == CHARACTERISTIC_NOTIFY_ID).FirstOrDefault();
                
                if (_notifyChar == null)
                {
                    logger.Error("NotifyChar is NULL");
                }
                else
                {
                    // After notifications are enabled, Switch moves to the stream of received
                    // notifications, and Synchronize makes callbacks run one at a time so the
                    // bytes of successive packets are enqueued in order.
                    _notifySub = _notifyChar
                        .EnableNotifications(false)
                        .Select(y => y.Characteristic.WhenNotificationReceived())
                        .Switch()
                        .Synchronize()
                        .Finally(
                            () =>
                            {
                                // Runs when the subscription is disposed, completes or fails; the
                                // disable request is subscribed so it actually runs, and any error
                                // from it is only logged.
                                _notifyChar
                                .DisableNotifications()
                                .Where(x => x.Characteristic.Service.Device.Status == ConnectionStatus.Connected)
                                .Subscribe(
                                    (_1) => { },
                                    (ex) => logger.Warn("Characteristic", "Could not cleanly disable notifications in RegisterAndNotify - " + ex?.ToString())
                                );
                            }
                        )
                        .Subscribe(result =>
                        {
                            try
                            {
                                // A reply can span several notifications, so payload bytes pile up
                                // in arrival order until ReceiveByte drains them.
                                foreach (Byte b in result.Data)
                                {
                                    ReceivedData.Enqueue(b);
                                }
                            }
                            #pragma warning disable RCS1075
                            catch (Exception)
                            #pragma warning restore RCS1075
                            {
                                logger.Warn("Could not Enque result Data");
                            }
                        }, (onError) =>
                        {
                            logger.Debug("Error Occured on Notify Sub: Error: " + onError.StackTrace);
                        },
                        () =>
                        {
                            logger.Debug("OnCompleted");
                        });
                }
            }
            #pragma warning disable RCS1075
            catch (Exception ex)
            #pragma warning restore RCS1075
            {
                logger.Debug("Register And Notify  failed with Exception:" + ex?.ToString());
                return;
            }
            finally
            {
                logger.Debug("Register And Notify executed");
            }
        }

        /// <summary>
        /// Emptying the queue first keeps leftover bytes from an earlier reply out of the next one.
        /// Enumerating a ConcurrentQueue walks a snapshot, so three stale bytes mean three
        /// dequeues, and bytes that arrive during the loop may stay queued.
        /// </summary>
        protected override void Send()
        {
            try
            {
                foreach (byte b in ReceivedData)
                {
                    ReceivedData.TryDequeue(out _);
                }

                var bytesToSend = GetSendBuffer;

                // Blocks until the asynchronous write finishes, because the Modbus base calls Send
                // synchronously; CallToWrite catches its own exceptions and logs them.
                CallToWrite(bytesToSend).Wait();
            }
            #pragma warning disable RCS1075
            catch (Exception)
            #pragma warning restore RCS1075
            {
                logger.Error("Could not write");
            }
        }

        /// <summary>
        /// Raises the disconnect notification instead of writing when the device reports it is not
        /// connected, and logs any exception instead of throwing it.
        /// </summary>
        private async Task CallToWrite(byte[] dataToSend)
        {
            try
            {
                if (!NativeDevice.IsConnected() || NativeDevice.IsDisconnected())
                {
                    logger.Debug("Device is not connected anymore");
                    OnDisconnected(EventArgs.Empty);
                }
                else
                {
                    await this.WriteAsync(dataToSend).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CallToWrite threw exception ----> " + ex.ToString());
            }
        }

        /// <summary>
        /// Registers for notifications first if they are not active, so the device's reply reaches
        /// the queue.
        /// </summary>
        public async Task WriteAsync(byte[] data)
        {
            if (!this.IsNotifying() || this._notifySub == null || this._characteristics == null)
            {
                this.RegisterAndNotify();
            }

            var writeCharacter = _characteristics?.Where(x => x.Uuid == CHARACTERISTIC_WRITE_ID).FirstOrDefault();
            if (writeCharacter != null)
            {
                // Write-without-response is preferred when supported; when neither write mode is
                // supported, no write happens.
                if (writeCharacter.CanWrite() && writeCharacter.CanWriteWithoutResponse())
                {
                    await writeCharacter.WriteWithoutResponse(data);
                }
                else if (writeCharacter.CanWrite() && writeCharacter.CanWriteWithResponse())
                {
                    await writeCharacter.Write(data);
                }
            }
            else if (this.NativeDevice != null)
            {
                // Used when no cached write characteristic exists: it writes through the device by
                // service and characteristic ids instead.
                await this.NativeDevice.WriteCharacteristic(SERVICE_ID, CHARACTERISTIC_WRITE_ID, data);
            }
            else
            {
                logger.Debug("NativeDevice is Null, cannot write to characteristic");
                return;
            }

           
        }

        /// <summary>
        /// Only clears the flag; the notification subscription and NativeDevice are kept.
        /// </summary>
        public override void Disconnect()
        {
            connected = false;
        }

        /// <summary>
        /// Raises the event, then pushes DeviceID as a string to DisconnectSubject, then clears the
        /// connected flag.
        /// </summary>
        public void OnDisconnected(EventArgs e)
        {
            DeviceDisconnected?.Invoke(this, e);
            DisconnectSubject.OnNext(DeviceID.ToString());
            connected = false;
        }
    }
}
