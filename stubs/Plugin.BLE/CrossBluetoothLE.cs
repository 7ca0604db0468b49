// Stand-in for the Plugin.BLE package: the Bluetooth radio of this host is off, so no device is ever found or connected.
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new RadioOff();

        class RadioOff : IBluetoothLE
        {
            public BluetoothState State => BluetoothState.Off;

            public IAdapter Adapter { get; } = new NoDevicesAdapter();
        }

        /// <summary>
        /// Scans end at once with nothing discovered, so the events are never raised.
        /// </summary>
        class NoDevicesAdapter : IAdapter
        {
            public event EventHandler<DeviceEventArgs> DeviceDiscovered;
            public event EventHandler<DeviceEventArgs> DeviceDisconnected;
            public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

            public ScanMode ScanMode { get; set; }

            public int ScanTimeout { get; set; }

            public bool IsScanning => false;

            public Task StartScanningForDevicesAsync()
            {
                return Task.CompletedTask;
            }

            public Task StopScanningForDevicesAsync()
            {
                return Task.CompletedTask;
            }

            public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default(ConnectParameters))
            {
                return Task.FromException(new DeviceConnectionException("Bluetooth is off."));
            }

            public Task DisconnectDeviceAsync(IDevice device)
            {
                return Task.CompletedTask;
            }
        }
    }
}
