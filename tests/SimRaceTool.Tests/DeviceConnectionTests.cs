/*
 * Checks that DeviceManager.Instance connects the base through FindDevices, then drops it and
 * reconnects it as hidsim_set_plugged unplugs and replugs it, reporting each change through
 * DeviceConnectionChanged. The manager is a singleton shared by the tests in this collection.
 */
using SimRaceTool.SDK;

namespace SimRaceTool.Tests;

[Collection("SimulatedBase")]
public class DeviceConnectionTests
{
    [Fact]
    public void FindDevicesConnectsTheBaseItsFiltersMatch()
    {
        var manager = DeviceManager.Instance;
        // An earlier test may have left the shared manager connected. Unplugging and awaiting
        // DISCONNECTED first, then replugging, makes Connect see a fresh plug-in.
        if (manager.IsMotorConnected)
        {
            SimulatedBase.hidsim_set_plugged(SimulatedBase.Base, 0);
            SimulatedBase.Await(DeviceConnectionState.DISCONNECTED, manager.FindDevices);
            SimulatedBase.hidsim_set_plugged(SimulatedBase.Base, 1);
        }

        SimulatedBase.Connect();

        Assert.True(manager.IsMotorConnected);
        Assert.False(manager.IsBootMode);
        Assert.Equal(0x36E6, manager.GetMotorVendorId());
        Assert.Equal(0x400F, manager.GetMotorProductId());
        Assert.Equal(new Version(1, 5), manager.GetMotorVersion());
    }

    [Fact]
    public void FindDevicesDropsTheUnpluggedBaseAndConnectsItWhenItIsBack()
    {
        var manager = SimulatedBase.Connect();
        var states = new List<DeviceConnectionState>();
        manager.DeviceConnectionChanged += states.Add;
        try
        {
            SimulatedBase.hidsim_set_plugged(SimulatedBase.Base, 0);
            manager.FindDevices();
            Assert.False(manager.IsMotorConnected);
            Assert.Null(manager.GetMotorState());

            SimulatedBase.hidsim_set_plugged(SimulatedBase.Base, 1);
            manager.FindDevices();
        }
        finally
        {
            manager.DeviceConnectionChanged -= states.Add;
        }

        // The unplug yields DISCONNECTING then DISCONNECTED, and the replug a single CONNECTED.
        // The handler is removed in the finally block, so later tests add nothing to the list.
        Assert.Equal([DeviceConnectionState.DISCONNECTING, DeviceConnectionState.DISCONNECTED, DeviceConnectionState.CONNECTED], states);
        SimulatedBase.Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
    }
}
