/*
 * Defines items shown in lists. ConfigItem and ComboConfigItem use plain auto-properties that
 * raise no change notice, while ButtonLightingItem routes both setters through SetProperty so
 * bound views update.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace SimRaceTool.Desktop.Models
{
    public class ConfigItem : BindableBase
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int Type { get; set; }
        public string Name { get; set; } = string.Empty;
        public string ModifyTime { get; set; } = string.Empty;
        public bool HasError { get; set; }
        public bool IsDefault { get; set; }
    }

    internal class ComboConfigItem
    {
        public string? Name { get; set; }
        public string? ModifyDate { get; set; }
    }

    internal class ButtonLightingItem : BindableBase
    {
        private string _Name = string.Empty;
        public string Name
        {
            get => _Name;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref _Name, value);
        }

        /// <summary>
        /// Starts gray, so an item shows a color before any brush is assigned.
        /// </summary>
        private SolidColorBrush _Brush = new(Colors.Gray);
        public SolidColorBrush Brush
        {
            get => _Brush;
            set => SetProperty(ref _Brush, value);
        }
    }
}
