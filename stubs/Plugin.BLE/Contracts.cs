// Stand-in for the Plugin.BLE package: the Bluetooth LE contracts (radio, adapter, device, service, characteristic).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        BluetoothState State { get; }

        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        ScanMode ScanMode { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        int ScanTimeout { get; set; }

        bool IsScanning { get; }

        Task StartScanningForDevicesAsync();

        Task StopScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default(ConnectParameters));

        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }

        string Name { get; }

        Task<IReadOnlyList<IService>> GetServicesAsync();

        Task<int> RequestMtuAsync(int requestValue);

        bool UpdateConnectionInterval(ConnectionInterval interval);
    }

    public interface IService
    {
        IDevice Device { get; }

        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        Guid Id { get; }

        string Uuid { get; }

        IService Service { get; }

        string StringValue { get; }

        Task StartUpdatesAsync();
    }

    /// <summary>
    /// Only Off and On here, Off as default; Plugin.BLE's enum also has Unknown, Unavailable,
    /// Unauthorized, TurningOn and TurningOff.
    /// </summary>
    public enum BluetoothState
    {
        Off,
        On
    }

    /// <summary>
    /// Plugin.BLE also has Passive, LowPower and Balanced.
    /// </summary>
    public enum ScanMode
    {
        LowLatency
    }
}
