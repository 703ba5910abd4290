/*
 * Bindable pair of latest and current versions, with a description. IsUpdateAvailable has no
 * backing field, so each version setter raises its change notification whenever it changes a
 * value.
 */
using Prism.Mvvm;

namespace SimRaceTool.Desktop.Models;

public class UpdateInfo : BindableBase
{
    private Version? _LatestVersion;
    private Version? _CurrentVersion;
    private string? _Description;

    /// <summary>
    /// 远程最新版本
    /// </summary>
    public Version? LatestVersion
    {
        get => _LatestVersion;
        set => SetProperty(ref _LatestVersion, value, () =>
        {
            RaisePropertyChanged(nameof(IsUpdateAvailable));
        });
    }

    /// <summary>
    /// 本地当前版本
    /// </summary>
    public Version? CurrentVersion
    {
        get => _CurrentVersion;
        set => SetProperty(ref _CurrentVersion, value, () =>
        {
            RaisePropertyChanged(nameof(IsUpdateAvailable));
        });
    }

    /// <summary>
    /// 当前版本描述
    /// </summary>
    public string? Description
    {
        get => _Description; 
        set => SetProperty(ref _Description, value);
    }

    /// <summary>
    /// Version compares component by component, so 1.2.0 against 1.1.9 gives true and equal
    /// versions give false.
    /// </summary>
    public bool IsUpdateAvailable => LatestVersion > CurrentVersion;
}
