/*
 * Edits one stored motor configuration. Load fetches the record by Config.Id and unpacks its
 * packed Value into bindable fields; Save packs the fields back and updates the record. Every
 * field setter except IsEditable marks IsChanged through SetProperty's callback, which runs only
 * when the value actually differs. Save needs a prior successful Load, since it writes through the
 * Model that Load fetched.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class MotorConfigViewModel : BindableBase
    {
        private bool _IsProtect = false;
        public bool IsProtect
        {
            get { return _IsProtect; }
            // SetProperty's callback runs only after a real change, so assigning the current value
            // does not mark the config as edited.
            set => SetProperty(ref _IsProtect, value, () => { IsChanged = true; });
        }
        
        private bool _IsReverse = false;
        public bool IsReverse
        {
            get { return _IsReverse; }
            set => SetProperty(ref _IsReverse, value, () => { IsChanged = true; });
        }

        private int _MaxAngle = 0;
        public int MaxAngle
        {
            get { return _MaxAngle; }
            set => SetProperty(ref _MaxAngle, value, () => { IsChanged = true; });
        }

        private int _LimitForce = 0;
        public int LimitForce
        {
            get { return _LimitForce; }
            set => SetProperty(ref _LimitForce, value, () => { IsChanged = true; });
        }

        private int _FeedbackForce = 0;
        public int FeedbackForce
        {
            get { return _FeedbackForce; }
            set => SetProperty(ref _FeedbackForce, value, () => { IsChanged = true; });
        }

        private int _MaxTorque = 0;
        public int MaxTorque
        {
            get { return _MaxTorque; }
            set => SetProperty(ref _MaxTorque, value, () => { IsChanged = true; });
        }

        private int _MachineDampingForce = 0;
        public int MachineDampingForce
        {
            get { return _MachineDampingForce; }
            set => SetProperty(ref _MachineDampingForce, value, () => { IsChanged = true; });
        }

        private int _MachineSpringForce = 0;
        public int MachineSpringForce
        {
            get { return _MachineSpringForce; }
            set => SetProperty(ref _MachineSpringForce, value, () => { IsChanged = true; });
        }

        private int _MaxRPM = 0;
        public int MaxRPM
        {
            get { return _MaxRPM; }
            set => SetProperty(ref _MaxRPM, value, () => { IsChanged = true; });
        }

        private int _RotationInertia = 0;
        public int RotationInertia
        {
            get { return _RotationInertia; }
            set => SetProperty(ref _RotationInertia, value, () => { IsChanged = true; });
        }

        private int _SineForce = 0;
        public int SineForce
        {
            get { return _SineForce; }
            set => SetProperty(ref _SineForce, value, () => { IsChanged = true; });
        }

        private int _SpringForce = 0;
        public int SpringForce
        {
            get { return _SpringForce; }
            set => SetProperty(ref _SpringForce, value, () => { IsChanged = true; });
        }

        private int _DampingForce = 0;
        public int DampingForce
        {
            get { return _DampingForce; }
            set => SetProperty(ref _DampingForce, value, () => { IsChanged = true; });
        }

        private int _InertialForce = 0;
        public int InertialForce
        {
            get { return _InertialForce; }
            set => SetProperty(ref _InertialForce, value, () => { IsChanged = true; });
        }

        private bool _IsEditable = false;
        public bool IsEditable
        {
            get { return _IsEditable; }
            // Changing editability is not an edit, so IsChanged is left alone.
            set => SetProperty(ref _IsEditable, value);
        }

        /// <summary>
        /// Set by any field setter once Load is done. This class does not clear it after Save.
        /// </summary>
        public bool IsChanged { get; set; }
        /// <summary>
        /// Must be set before Load; a null Config makes Load do nothing.
        /// </summary>
        public ConfigItem Config { get; set; }
        private readonly ConfigRepository Repository = new();
        /// <summary>
        /// The record fetched by Load and rewritten by Save. It stays null until a Load finds the
        /// id, and a later Load that finds nothing sets it back to null.
        /// </summary>
        private ConfigModel Model = null;

        /// <summary>
        /// When Config or the record is missing, the fields keep their current values and IsChanged
        /// stays as it was.
        /// </summary>
        public void Load()
        {
            if (Config != null)
            {
                Model = Repository.Get(Config.Id);
                if (Model != null)
                {
                    var data = new MotorConfigData();
                    data.Unpack(Model.Value);
                    // A stored flag counts as on only when it is exactly 1.
                    IsProtect = data.HandProtect == 1;
                    IsReverse = data.FeedbackReverse == 1;
                    MaxAngle = data.MaxAngle;
                    LimitForce = data.LimitForce;
                    FeedbackForce = data.FeedbackForce;
                    MaxTorque = data.MaxTorque;
                    MachineDampingForce = data.MachineDampingForce;
                    MachineSpringForce = data.MachineSpringForce;
                    MaxRPM = data.MaxRPM;
                    RotationInertia = data.RotationInertia;
                    SineForce = data.SineForce;
                    SpringForce = data.SpringForce;
                    DampingForce = data.DampingForce;
                    InertialForce = data.InertialForce;
                    // The setters above set IsChanged; the loaded config counts as unedited.
                    IsChanged = false;
                }
            }
        }

        /// <summary>
        /// Returns 0 both when there is nothing to save and when the write went through. It returns
        /// 1 only when there are edits but no loaded record. Callers that need to tell those cases
        /// apart must check IsChanged before calling.
        /// </summary>
        public int Save()
        {
            if (!IsChanged)
            {
                return 0;
            }
            if (Model == null)
            {
                return 1;
            }
            // Flags are written as 1 or 0, matching the == 1 test in Load, so any other stored
            // flag value becomes 0 once the config is saved.
            var data = new MotorConfigData
            {
                HandProtect = IsProtect ? 1 : 0,
                FeedbackReverse = IsReverse ? 1 : 0,
                MaxAngle = MaxAngle,
                LimitForce = LimitForce,
                FeedbackForce = FeedbackForce,
                MaxTorque = MaxTorque,
                MachineDampingForce = MachineDampingForce,
                MachineSpringForce = MachineSpringForce,
                MaxRPM = MaxRPM,
                RotationInertia = RotationInertia,
                SineForce = SineForce,
                SpringForce = SpringForce,
                DampingForce = DampingForce,
                InertialForce = InertialForce,
            };
            // Value is replaced whole by the packed data, and ModifyDate is set to the current UTC
            // time in Unix seconds before the record is updated.
            Model.Value = data.Pack();
            Model.ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Repository.Update(Model);
            return 0;
        }
    }
}
