// Stand-in for Plugin.BluetoothLE (the BLE radio, not rebuilt): the types the app and 018 name, with the
// members they call. CrossBleAdapter.Current is a SimulatedAdapter that finds the SimulatedDevices a host
// or test registers.
using System;
using System.Collections.Generic;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { PoweredOn }

    public enum ConnectionStatus { Disconnected, Disconnecting, Connected }

    public enum BleScanType { Balanced }

    public class ScanConfig
    {
        public BleScanType ScanType { get; set; }

        /// <summary>Only devices that offer one of these services are found; empty or null finds all.</summary>
        public List<Guid> ServiceUuids { get; set; }
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        bool IsScanning { get; }
        IObservable<AdapterStatus> WhenStatusChanged();
        IObservable<IScanResult> Scan(ScanConfig config = null);
        IObservable<IScanResult> ScanExtra(ScanConfig config = null, bool restart = false);
        void StopScan();
        IObservable<IEnumerable<IDevice>> GetConnectedDevices();
    }

    public interface IAdvertisementData
    {
        string LocalName { get; }
    }

    public interface IScanResult
    {
        IDevice Device { get; }
        int Rssi { get; }
        IAdvertisementData AdvertisementData { get; }
    }

    public interface IDevice
    {
        string Name { get; }
        Guid Uuid { get; }
        ConnectionStatus Status { get; }
        IObservable<ConnectionStatus> WhenStatusChanged();
        /// <summary>Connects and gives the device once connected.</summary>
        IObservable<IDevice> ConnectWait();
        void CancelConnection();
        bool IsConnected();
        bool IsDisconnected();
        /// <summary>The device each time its link goes down.</summary>
        IObservable<IDevice> WhenDisconnected();
        /// <summary>The service with this id; fails while the device is not connected.</summary>
        IObservable<IGattService> GetKnownService(Guid serviceUuid);
        IObservable<GattResult> WriteCharacteristic(Guid serviceUuid, Guid characteristicUuid, byte[] data);
    }

    public interface IGattService
    {
        Guid Uuid { get; }
        IDevice Device { get; }
        IObservable<IGattCharacteristic> DiscoverCharacteristics();
    }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        IGattService Service { get; }
        bool IsNotifying { get; }
        bool CanWrite();
        bool CanWriteWithResponse();
        bool CanWriteWithoutResponse();
        IObservable<GattResult> Write(byte[] data);
        IObservable<GattResult> WriteWithoutResponse(byte[] data);
        /// <summary>Turns notifications on and gives one result when they are.</summary>
        IObservable<GattResult> EnableNotifications(bool useIndicationsIfAvailable = false);
        IObservable<GattResult> DisableNotifications();
        IObservable<GattResult> WhenNotificationReceived();
    }

    /// <summary>The outcome of a GATT operation: the characteristic and the bytes written or received.</summary>
    public class GattResult
    {
        public GattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }
}
