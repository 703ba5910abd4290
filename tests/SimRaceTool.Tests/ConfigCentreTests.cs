using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.ViewModels;
using SimRaceTool.SDK;
using static SimRaceTool.Tests.SimulatedBase;

namespace SimRaceTool.Tests;

/// <summary>
/// The config centre's jobs through its view models as the pages call them, against the simulated
/// base (motor 0x400F, wheel 0xA109, pedals 0x1001) and the database the app creates in its data
/// folder, here under a temporary XDG_CONFIG_HOME (SimulatedBase.TemporaryUserFolders). What unpacks WPF colours or points (wheel and
/// pedals configs, the defaults, applying a combo) is followed through the code instead (README).
/// </summary>
[Collection("SimulatedBase")]
public class ConfigCentreTests
{
    static ConfigCentreTests()
    {
        DatabaseHelper.InitializeDatabase(); // as MainWindow.OnSourceInitialized does
    }

    private readonly DeviceManager manager = Connect();
    private readonly ConfigRepository configs = new();

    /// <summary>MotorPage's Create: the base's current motor settings saved under a name.</summary>
    private ConfigItem SaveMotorConfig(string name)
    {
        Await(DeviceProperty.MOTOR_DATA, manager.ReadMotorData);
        Assert.Equal(0, new MotorViewModel().InsertMotorConfig(name));
        var model = configs.GetAll((int)ConfigType.MotorConfig, name).Single();
        return new ConfigItem { Id = model.Id, Name = name, Type = model.Type, ProductId = model.ProductId };
    }

    private MotorConfigData Stored(ConfigItem item)
    {
        var data = new MotorConfigData();
        data.Unpack(configs.Get(item.Id)!.Value);
        return data;
    }

    /// <summary>A motor config and stored wheel and pedals configs of the connected products.</summary>
    private (ConfigItem Motor, int Wheel, int Pedals) Parts(string name)
    {
        Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
        var wheel = new ConfigModel { Type = (int)ConfigType.WheelConfig, ProductId = 0xA109, Name = name };
        var pedals = new ConfigModel { Type = (int)ConfigType.PedalsConfig, ProductId = 0x1001, Name = name };
        configs.Insert(wheel);
        configs.Insert(pedals);
        return (SaveMotorConfig(name), wheel.Id, pedals.Id);
    }

    /// <summary>ConfigCenterPage's Add: a new combo, its parts picked from the lists Load fills.</summary>
    private static int SaveCombo(ComboConfigViewModel combo, string name, int motor, int wheel, int pedals)
    {
        combo.Load();
        combo.Name = name;
        combo.MotorConfig = combo.MotorConfigs.Single(c => c.Id == motor);
        combo.WheelConfig = combo.WheelConfigs.Single(c => c.Id == wheel);
        combo.PedalsConfig = combo.PedalsConfigs.Single(c => c.Id == pedals);
        return combo.Save();
    }

    /// <summary>The combo list as ComboConfigsPage loads it, for the connected products.</summary>
    private static ConfigItem ListedCombo(ConfigsViewModel centre, string name)
    {
        centre.LoadComboConfigs();
        return centre.ComboConfigs.Single(c => c.Name == name);
    }

    [Fact]
    public void MotorConfigIsSavedFromTheBasesSettings()
    {
        var item = SaveMotorConfig("Saved");

        var device = manager.GetMotorData()!;
        var data = Stored(item);
        Assert.Equal((device.MaxAngle, device.MaxTorque, device.HandFreeProtect, device.ForceFeedbackGain),
            (data.MaxAngle, data.MaxTorque, data.HandProtect, data.FeedbackForce));
        Assert.Equal(0x400F, item.ProductId);
        // The input dialog's checks: a taken name, no name.
        Assert.Equal(2, new MotorViewModel().InsertMotorConfig("Saved"));
        Assert.Equal(1, new MotorViewModel().InsertMotorConfig(""));
    }

    [Fact]
    public void AppliedMotorConfigIsWrittenToTheBase()
    {
        var item = SaveMotorConfig("Applied");
        var saved = manager.GetMotorData()!.MaxAngle;
        var data = manager.GetMotorData()!;
        data.MaxAngle = saved + 90;
        manager.WriteMotorData(data);

        Assert.Equal(0, new ConfigsViewModel().WriteConfig(item));
        data.MaxAngle = 0;
        Await(DeviceProperty.MOTOR_DATA, manager.ReadMotorData);

        Assert.Equal(saved, manager.GetMotorData()!.MaxAngle);
    }

    [Fact]
    public void MotorConfigEditorSavesOnlyWhatWasChanged()
    {
        var item = SaveMotorConfig("Edited");
        var model = configs.Get(item.Id)!;
        model.ModifyDate = 1;
        configs.Update(model);

        // MotorConfigPage loads the view model; its Save button saves it.
        var editor = new MotorConfigViewModel { Config = item, IsEditable = true };
        editor.Load();
        Assert.Equal(0, editor.Save());
        Assert.Equal(1, configs.Get(item.Id)!.ModifyDate);

        editor.MaxAngle += 90;
        Assert.Equal(0, editor.Save());
        Assert.Equal(editor.MaxAngle, Stored(item).MaxAngle);
        Assert.NotEqual(1, configs.Get(item.Id)!.ModifyDate);
    }

    [Fact]
    public void RenameRefusesEmptyAndTakenNames()
    {
        var item = SaveMotorConfig("Rename me");
        SaveMotorConfig("Taken");
        var centre = new ConfigsViewModel();

        Assert.Equal(1, centre.RenameConfig(item, ""));
        Assert.Equal(2, centre.RenameConfig(item, "Taken"));
        Assert.Equal(0, centre.RenameConfig(item, "Spa's wet"));

        Assert.Equal("Spa's wet", configs.Get(item.Id)!.Name);
        Assert.Equal("Taken", configs.GetAll((int)ConfigType.MotorConfig, "Taken").Single().Name);
    }

    [Fact]
    public void ComboIsCreatedEditedRenamedAndDeleted()
    {
        var (motor, wheel, pedals) = Parts("Combo part");
        var create = new ComboConfigViewModel();
        create.Load();
        Assert.Equal(1, create.Save());
        Assert.Equal([Resources.config_name_error_1], create.GetErrors("Name").Cast<string>());
        Assert.Equal([""], create.GetErrors("MotorConfig").Cast<string>());
        Assert.Equal(0, SaveCombo(create, "Dry", motor.Id, wheel, pedals));
        Assert.Equal(0, SaveCombo(new ComboConfigViewModel(), "Wet", motor.Id, wheel, pedals));

        var centre = new ConfigsViewModel();
        var dry = ListedCombo(centre, "Dry");
        Assert.False(dry.HasError);

        // ShowDetail(type 0): the combo's parts are picked again; its own name is no clash.
        var edit = new ComboConfigViewModel { ComboConfig = dry };
        edit.Load();
        Assert.Equal((motor.Id, wheel, pedals), (edit.MotorConfig.Id, edit.WheelConfig.Id, edit.PedalsConfig.Id));
        Assert.False(edit.HasErrors);
        edit.Name = "Wet";
        Assert.Equal(1, edit.Save());
        Assert.Equal([Resources.config_name_error_2], edit.GetErrors("Name").Cast<string>());
        edit.Name = "Dry";
        edit.WheelConfig = null!;
        Assert.Equal(1, edit.Save());
        edit.WheelConfig = edit.WheelConfigs.Single(c => c.Id == wheel);
        Assert.Equal(0, edit.Save());
        Assert.Equal(dry.Id, ListedCombo(centre, "Dry").Id);

        Assert.Equal(2, centre.RenameConfig(dry, "Wet"));
        Assert.Equal(0, centre.RenameConfig(dry, "Dry 2"));
        dry = ListedCombo(centre, "Dry 2");

        var result = -1;
        centre.DeleteConfig(dry, r => result = r);
        Assert.Equal(0, result);
        centre.Refresh((int)ConfigType.Combo);
        Assert.DoesNotContain(centre.ComboConfigs, c => c.Id == dry.Id);
        Assert.Equal(1, centre.WriteConfig(dry));
    }

    [Fact]
    public async Task DeletingAPartBreaksTheCombosThatUseIt()
    {
        var (motor, wheel, pedals) = Parts("Deleted part");
        Assert.Equal(0, SaveCombo(new ComboConfigViewModel(), "Broken", motor.Id, wheel, pedals));
        var centre = new ConfigsViewModel();
        Assert.True(centre.ExistComboBind(motor)); // the warning dialog's second message

        var done = new TaskCompletionSource<int>();
        centre.DeleteConfig(motor, done.SetResult);
        Assert.Equal(0, await done.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        Assert.Null(configs.Get(motor.Id));
        Assert.Equal(1, centre.WriteConfig(motor));
        Assert.False(centre.ExistComboBind(motor));
        // ConfigCenterPage shows ConfigDisableDialog for such a combo instead of applying it.
        var broken = ListedCombo(centre, "Broken");
        Assert.True(broken.HasError);
        Assert.Equal(1, centre.WriteConfig(broken));
    }

    [Fact]
    public void ComboListFollowsAWheelSwappedWhileConnected()
    {
        var (motor, wheel, pedals) = Parts("Swapped");
        Assert.Equal(0, SaveCombo(new ComboConfigViewModel(), "Swapped", motor.Id, wheel, pedals));
        // The page opens while another wheel is fitted; then the base reports wheel 0xA109 again.
        manager.GetMotorState()!.WheelPID = 0xA10B;
        var centre = new ConfigsViewModel();
        centre.OnStart();
        try
        {
            Assert.DoesNotContain(centre.ComboConfigs, c => c.Name == "Swapped");
            Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
            Assert.Contains(centre.ComboConfigs, c => c.Name == "Swapped");
        }
        finally
        {
            centre.OnStop();
        }
    }
}
