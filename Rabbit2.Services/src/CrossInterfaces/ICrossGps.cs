/*
 * Location contract: callers start and stop updates, ask for a GpsPermission state, and receive
 * positions and text status through events; the enum lists the permission states that can be
 * reported.
 */
using System;
using Rabbit2.Services.Models;

namespace Rabbit2.Services.CrossInterfaces
{
    public enum GpsPermission
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface ICrossGps
    {
        void StartLocationUpdates();
        void StopLocationUpdates();
        GpsPermission GetPermissionStatus();
        event EventHandler<GpsPositon> PositionChanged;
        event EventHandler<String> StatusChanged;
    }
}
