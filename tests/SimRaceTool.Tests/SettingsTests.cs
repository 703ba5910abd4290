using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.Desktop.ViewModels;
using SimRaceTool.SDK;
using Stubs;

namespace SimRaceTool.Tests;

/// <summary>
/// The settings page's jobs and the app update, against the loopback stand-in that
/// Settings.UpdateUrl and DeviceManager.FirmwareServer point at. SettingsViewModel's constructor
/// reads the autostart Run key, which Linux lacks (Registry.CurrentUser is null), so the tests take
/// the view model without it; the registry, pages and dialogs are followed through the code (README).
/// </summary>
[Collection("SimulatedBase")]
public class SettingsTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory().FullName;
    private readonly StubHttpServer server;

    public SettingsTests()
    {
        server = new StubHttpServer(root);
        Settings.Default.UpdateUrl = server.BaseAddress;
        DeviceManager.FirmwareServer = server.BaseAddress.TrimEnd('/');
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(root, true);
    }

    [Fact]
    public void UpdateCheckComparesTheServedVersionAndReadsItsMessageInTheChosenLanguage()
    {
        var settings = NewSettingsViewModel();
        Serve("App_Version.json", """{"Version":"99.0","MessageEn":"Fixes","MessagePl":"Poprawki"}""");
        AwaitVersion(settings, settings.LoadAppVersion);
        Assert.True(settings.UpdateInfo.IsUpdateAvailable);
        Assert.Equal("Fixes", settings.UpdateInfo.Description);

        // Choosing Polski stores pl-PL and reads the message again in that language.
        AwaitVersion(settings, () => settings.LanguageIndex = 3);
        Assert.Equal("pl-PL", Settings.Default.Language);
        Assert.Equal("Poprawki", settings.UpdateInfo.Description);

        Serve("App_Version.json", """{"Version":"0.9"}""");
        AwaitVersion(settings, settings.LoadAppVersion);
        Assert.False(settings.UpdateInfo.IsUpdateAvailable);
    }

    [Fact]
    public void DownloadUnpacksThePackageIntoUpdateTemp()
    {
        using (var zip = ZipFile.Open(Path.Combine(root, "Update.zip"), ZipArchiveMode.Create))
        {
            File.WriteAllText(Path.Combine(root, "app"), "app");
            zip.CreateEntryFromFile(Path.Combine(root, "app"), "SimRaceTool.exe");
            zip.CreateEntryFromFile(Path.Combine(root, "app"), "www/index_pc_1.html");
        }
        var temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimRaceTool", "UpdateTemp");
        var original = HttpHelper.HttpClient;
        try
        {
            // With the served Content-Length, then without one, as a chunked reply comes.
            foreach (var client in new[] { original, new HttpClient(new WithoutLength()) })
            {
                HttpHelper.HttpClient = client;
                var progress = new List<double>();
                Assert.Equal(0, Update(progress));
                Assert.Equal(["SimRaceTool.exe", "www/index_pc_1.html"],
                    Directory.GetFiles(temp, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(temp, f)).Order());
                Assert.Equal("app", File.ReadAllText(Path.Combine(temp, "www", "index_pc_1.html")));
                Assert.All(progress, p => Assert.InRange(p, 0, 100));
                Assert.Equal(100, progress.Last());
                Directory.Delete(temp, true);
            }
        }
        finally
        {
            HttpHelper.HttpClient = original;
        }

        // A failed download leaves no UpdateTemp for the updater to install.
        File.Delete(Path.Combine(root, "Update.zip"));
        Assert.Equal(1, Update([]));
        Assert.False(Directory.Exists(temp));
    }

    [Fact]
    public void SettingsShowTheConnectedPartsAndCheckTheirFirmware()
    {
        Serve("36E6_400F/version", "1.6");
        Serve("36E6_A109/version", "1.4");
        var manager = SimulatedBase.Connect();
        SimulatedBase.Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
        var settings = NewSettingsViewModel();
        using var checks = new CountdownEvent(2);
        settings.PropertyChanged += (o, e) =>
        {
            if (e.PropertyName is nameof(SettingsViewModel.IsMotorUpgradable) or nameof(SettingsViewModel.IsWheelUpgradable))
                checks.Signal();
        };

        settings.OnStart(); // as SettingsPage does when loaded
        try
        {
            Assert.True(checks.Wait(TimeSpan.FromSeconds(10)), "no upgradable part");
            Assert.True(settings.IsMotorConnected && settings.IsWheelConnected && settings.IsPedalsConnected);
            Assert.Equal(manager.GetMotorVersion(), settings.MotorVersion);
            Assert.Equal(new Version(1, 3), settings.WheelVersion);
        }
        finally
        {
            settings.OnStop();
        }
    }

    /// <summary>SettingsViewModel without its constructor; UpdateInfo as the constructor sets it.</summary>
    private static SettingsViewModel NewSettingsViewModel()
    {
        var settings = (SettingsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SettingsViewModel));
        settings.UpdateInfo = new UpdateInfo { CurrentVersion = typeof(SettingsViewModel).Assembly.GetName().Version };
        return settings;
    }

    /// <summary>Runs a job that reads App_Version.json and waits until the page is told of it.</summary>
    private static void AwaitVersion(SettingsViewModel settings, Action job)
    {
        var done = new TaskCompletionSource();
        PropertyChangedEventHandler handler = (o, e) =>
        {
            if (e.PropertyName == nameof(SettingsViewModel.NewVersionText)) done.TrySetResult();
        };
        settings.PropertyChanged += handler;
        job();
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(5)), "no version read");
        settings.PropertyChanged -= handler;
    }

    /// <summary>AppUpdateDialog's Update: the download and unzip; returns the result.</summary>
    private static int Update(List<double> progress)
    {
        var result = new TaskCompletionSource<int>();
        new AppUpdateViewModel().Update(progress.Add, state => { }, r => result.TrySetResult(r));
        Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "no complete");
        return result.Task.Result;
    }

    private void Serve(string path, string content)
    {
        var file = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
    }

    /// <summary>Hands the body on as a stream of unknown length.</summary>
    private sealed class WithoutLength() : DelegatingHandler(new HttpClientHandler())
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            var response = await base.SendAsync(request, token);
            response.Content = new StreamContent(await response.Content.ReadAsStreamAsync(token));
            return response;
        }
    }
}
