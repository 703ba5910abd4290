/*
 * Checks that ShiftViewModel's Gear follows byte 20 of the simulated base's input report, going to
 * 3 and then back to 0.
 */
using SimRaceTool.Desktop.ViewModels;

namespace SimRaceTool.Tests;

[Collection("SimulatedBase")]
public class ShiftViewModelTests
{
    [Fact]
    public void GearFollowsTheBasesInputReport()
    {
        var manager = SimulatedBase.Connect();
        var vm = new ShiftViewModel();
        vm.OnStart();
        var report = new byte[64];
        report[0] = 0x01; report[1] = 0x21; report[2] = 0x11;
        try
        {
            report[20] = 0b100; // GEAR_3
            SimulatedBase.hidsim_set_input(SimulatedBase.Base, 0, report, report.Length);
            manager.StartOriginalInput();
            // Polls for up to five seconds because the report reaches Gear asynchronously.
            Assert.True(SpinWait.SpinUntil(() => vm.Gear == 3, 5000), $"gear {vm.Gear}");

            report[20] = 0;
            SimulatedBase.hidsim_set_input(SimulatedBase.Base, 0, report, report.Length);
            Assert.True(SpinWait.SpinUntil(() => vm.Gear == 0, 5000), $"gear {vm.Gear}");
        }
        finally
        {
            // Runs even when an assertion fails, so the view model is stopped after every run.
            vm.OnStop();
        }
    }
}
