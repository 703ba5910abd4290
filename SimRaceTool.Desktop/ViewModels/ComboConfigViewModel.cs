/*
 * Backs a form that creates or edits a combo, a named set of one motor, one wheel and one pedals
 * config, and reports field errors through INotifyDataErrorInfo. To edit, set ComboConfig before
 * calling Load, which fills the three choice lists for the product ids DeviceManager reports and
 * preselects the combo's stored parts. Picking a part clears its error and refreshes IsCanSave.
 * Save reruns every check and writes through ComboConfigRepository only when no error remains. All
 * error state lives in _Errors, keyed by property name, and each change to it raises ErrorsChanged
 * for that name.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimRaceTool.Desktop.ViewModels
{
    class ComboConfigViewModel : BindableBase, INotifyDataErrorInfo
    {
        public ObservableCollection<ConfigItem> MotorConfigs { get; set; } = [];
        public ObservableCollection<ConfigItem> WheelConfigs { get; set; } = [];
        public ObservableCollection<ConfigItem> PedalsConfigs { get; set; } = [];

        private readonly ConfigRepository ConfigRepository = new();
        private readonly ComboConfigRepository ComboRepository = new();

        /// <summary>
        /// A key is present only while that property has at least one message, so HasErrors is just
        /// whether any key remains.
        /// </summary>
        private readonly Dictionary<string, List<string>> _Errors = [];

        private ConfigItem _MotorConfig;
        public ConfigItem MotorConfig
        {
            get => _MotorConfig;
            // Choosing a part clears its error at once, while setting null leaves any error for
            // the next validation; IsCanSave is raised on every change, null included.
            set => SetProperty(ref _MotorConfig, value, () =>
            {
                if (value != null) ClearErrors(nameof(MotorConfig));
                RaisePropertyChanged(nameof(IsCanSave));
            });
        }

        private ConfigItem _WheelConfig;
        public ConfigItem WheelConfig
        {
            get => _WheelConfig;
            set => SetProperty(ref _WheelConfig, value, () =>
            {
                if (value != null) ClearErrors(nameof(WheelConfig));
                RaisePropertyChanged(nameof(IsCanSave));
            });
        }

        private ConfigItem _PedalsConfig;
        public ConfigItem PedalsConfig
        {
            get => _PedalsConfig;
            set => SetProperty(ref _PedalsConfig, value, () =>
            {
                if (value != null) ClearErrors(nameof(PedalsConfig));
                RaisePropertyChanged(nameof(IsCanSave));
            });
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            // A new name refreshes IsCanSave but is not validated here; ValidateName runs only
            // from Save.
            set => SetProperty(ref _Name, value, () =>
            {
                RaisePropertyChanged(nameof(IsCanSave));
            });
        }
        private string _Description;
        public string Description
        {
            get => _Description;
            set => SetProperty(ref _Description, value);
        }

        /// <summary>
        /// Gates saving on a non-empty name and all three parts chosen; whether the name is already
        /// taken is checked only in Save.
        /// </summary>
        public bool IsCanSave => !string.IsNullOrEmpty(Name) && MotorConfig != null && WheelConfig != null && PedalsConfig != null;

        /// <summary>
        /// The combo being edited, or null for a new one; Load and Save both branch on it.
        /// </summary>
        private ConfigItem _ComboConfig;
        public ConfigItem ComboConfig
        {
            get => _ComboConfig;
            set => SetProperty(ref _ComboConfig, value);
        }

        public bool HasErrors => _Errors.Count != 0;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Each list is rebuilt from ConfigRepository for its config type and the connected product
        /// id, which is 0 when the device or its state is missing. The row whose Id equals the
        /// combo's stored id is assigned through the setter, so it becomes selected, its error is
        /// cleared and IsCanSave is raised.
        /// </summary>
        public void Load()
        {
            ComboConfigModel comboConfig = null;
            if (ComboConfig != null)
            {
                Name = ComboConfig.Name;
                comboConfig = ComboRepository.Get(ComboConfig.Id);
            }
            var motorPid = DeviceManager.Instance.GetMotorProductId() ?? 0;
            var wheelPid = DeviceManager.Instance.GetMotorState()?.WheelPID ?? 0;
            var pedalsPid = DeviceManager.Instance.GetMotorState()?.PedalsPID ?? 0;
            MotorConfigs.Clear();
            foreach (var config in ConfigRepository.GetAll((int)ConfigType.MotorConfig, motorPid))
            {
                var configItem = new ConfigItem
                {
                    Id = config.Id,
                    Name = config.Name,
                    Type = config.Type,
                    ProductId = config.ProductId
                };
                MotorConfigs.Add(configItem);
                if (comboConfig?.MotorCid == config.Id) MotorConfig = configItem;
            }
            WheelConfigs.Clear();
            foreach (var config in ConfigRepository.GetAll((int)ConfigType.WheelConfig, wheelPid))
            {
                var configItem = new ConfigItem
                {
                    Id = config.Id,
                    Name = config.Name,
                    Type = config.Type,
                    ProductId = config.ProductId
                };
                WheelConfigs.Add(configItem);
                if (comboConfig?.WheelCid == config.Id) WheelConfig = configItem;
            }
            PedalsConfigs.Clear();
            foreach (var config in ConfigRepository.GetAll((int)ConfigType.PedalsConfig, pedalsPid))
            {
                var configItem = new ConfigItem
                {
                    Id = config.Id,
                    Name = config.Name,
                    Type = config.Type,
                    ProductId = config.ProductId
                };
                PedalsConfigs.Add(configItem);
                if (comboConfig?.PedalsCid == config.Id) PedalsConfig = configItem;
            }
            // Only when editing: a stored part id with no match in the current list, such as a
            // config saved for another product id, stays null and is flagged.
            if (ComboConfig != null) ValidateSelectedItem();
        }
        /// <summary>
        /// Errors are added with an empty message, so they mark the field without text; clearing
        /// before each check keeps duplicates from piling up.
        /// </summary>
        void ValidateSelectedItem()
        {
            ClearErrors(nameof(MotorConfig));
            if (MotorConfig == null) AddError(nameof(MotorConfig));
            ClearErrors(nameof(WheelConfig));
            if (WheelConfig == null) AddError(nameof(WheelConfig));
            ClearErrors(nameof(PedalsConfig));
            if (PedalsConfig == null) AddError(nameof(PedalsConfig));
        }
        void ValidateName()
        {
            ClearErrors(nameof(Name));
            if (string.IsNullOrEmpty(Name))
            {
                AddError(nameof(Name), Resources.config_name_error_1);
            }
            else
            {
                // A taken name passes only when it is the edited combo's own name. Example:
                // editing combo A and keeping A passes; for a new combo ComboConfig is null,
                // Name.Equals(null) is false and the error is added.
                if (ComboRepository.GetAll(Name).Count > 0)
                {
                    if (!Name.Equals(ComboConfig?.Name))
                        AddError(nameof(Name), Resources.config_name_error_2);
                }
            }
        }
        /// <summary>
        /// Returns 1 when any check fails, with nothing written, and 0 after an insert or update.
        /// ModifyDate is stored in Unix seconds.
        /// </summary>
        public int Save()
        {
            ValidateSelectedItem();
            ValidateName();
            if (HasErrors) return 1;

            ComboConfigModel comboConfig = new()
            {
                Name = Name,
                MotorCid = MotorConfig?.Id ?? 0,
                WheelCid = WheelConfig?.Id ?? 0,
                PedalsCid = PedalsConfig?.Id ?? 0,
                MotorPid = MotorConfig?.ProductId ?? 0,
                WheelPid = WheelConfig?.ProductId ?? 0,
                PedalsPid = PedalsConfig?.ProductId ?? 0,
                ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            if (ComboConfig != null)
            {
                comboConfig.Id = ComboConfig.Id;
                ComboRepository.Update(comboConfig);
            }
            else
            {
                ComboRepository.Insert(comboConfig);
            }
            return 0;
        }

        /// <summary>
        /// Returns a new list copied from _Errors, so a caller cannot change the stored messages;
        /// an unknown name gets an empty list, while a null or empty name throws.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException(nameof(propertyName));
            List<string> result = [];
            if (_Errors.TryGetValue(propertyName, out var errors))
            {
                foreach (var error in errors)
                    result.Add(error);
            }
            return result;
        }
        void AddError(string propertyName, string error = "")
        {
            if (!_Errors.ContainsKey(propertyName))
                _Errors[propertyName] = [];
            _Errors[propertyName].Add(error);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        public void ClearNameError()
        {
            ClearErrors(nameof(Name));
        }
        public void ClearMotorConfigError()
        {
            ClearErrors(nameof(MotorConfig));
        }
        public void ClearWheelConfigError()
        {
            ClearErrors(nameof(WheelConfig));
        }
        public void ClearPedalsConfigError()
        {
            ClearErrors(nameof(PedalsConfig));
        }
        /// <summary>
        /// Notifies only when an entry was actually removed, so clearing a property with no errors
        /// raises nothing.
        /// </summary>
        void ClearErrors(string propertyName)
        {
            if (_Errors.Remove(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
