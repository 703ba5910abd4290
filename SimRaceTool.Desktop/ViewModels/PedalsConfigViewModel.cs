/*
 * Edits one stored pedals config: three axis reverse flags and three four-point response curves.
 * Load reads the ConfigModel whose id is Config.Id, unpacks its Value and scales each curve
 * coordinate from the stored 0 to 65535 range into 0 to 1 for the view. Save and GetData apply the
 * inverse scaling, and SetData fills the view from data a caller supplies without touching the
 * repository. IsChanged is set by the reverse-flag setters and cleared after Load and SetData;
 * Save writes only while it is true and needs the Model kept by an earlier Load. The live axis
 * values are never stored.
 */
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using System;
using System.Windows;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class PedalsConfigViewModel : BindableBase
    {
        /// <summary>
        /// Used by Load to fetch the model and by Save to update it.
        /// </summary>
        private readonly ConfigRepository Repository = new ConfigRepository();
        /// <summary>
        /// True if the data has changed.
        /// </summary>
        public bool IsChanged { get; set; } = false;

        /// <summary>
        /// True if the clutch axis is reversed.
        /// </summary>
        private bool _IsClutchReverse;
        /// <summary>
        /// Prism calls the callback only when the value actually changes, so re-setting the same
        /// flag does not mark the view as changed; among this class's members only the three
        /// reverse setters set IsChanged, and its public setter lets other code set it too.
        /// </summary>
        public bool IsClutchReverse
        {
            get => _IsClutchReverse;
            set => SetProperty(ref _IsClutchReverse, value, () => { IsChanged = true; });
        }

        /// <summary>
        /// True if the brake axis is reversed.
        /// </summary>
        private bool _IsBrakeReverse;
        public bool IsBrakeReverse
        {
            get => _IsBrakeReverse;
            set => SetProperty(ref _IsBrakeReverse, value, () => { IsChanged = true; });
        }

        /// <summary>
        /// True if the throttle axis is reversed.
        /// </summary>
        private bool _IsThrottleReverse;
        public bool IsThrottleReverse
        {
            get => _IsThrottleReverse;
            set => SetProperty(ref _IsThrottleReverse, value, () => { IsChanged = true; });
        }

        /// <summary>
        /// The clutch response curve.
        /// </summary>
        public ResponseCurve ClutchCurve { get; } = new ResponseCurve();

        /// <summary>
        /// The brake response curve.
        /// </summary>
        public ResponseCurve BrakeCurve { get; } = new ResponseCurve();

        /// <summary>
        /// The throttle response curve.
        /// </summary>
        public ResponseCurve ThrottleCurve { get; } = new ResponseCurve();

        /// <summary>
        /// The clutch current value.
        /// </summary>
        private double _ClutchValue;
        /// <summary>
        /// Not read by Load, Save or GetData and has no change callback, so updating it never marks
        /// the config as changed.
        /// </summary>
        public double ClutchValue
        {
            get => _ClutchValue;
            set => SetProperty(ref _ClutchValue, value);
        }

        /// <summary>
        /// The brake current value.
        /// </summary>
        private double _BrakeValue;
        public double BrakeValue
        {
            get => _BrakeValue;
            set => SetProperty(ref _BrakeValue, value);
        }

        /// <summary>
        /// The throttle current value.
        /// </summary>
        private double _ThrottleValue;
        public double ThrottleValue
        {
            get => _ThrottleValue;
            set => SetProperty(ref _ThrottleValue, value);
        }

        /// <summary>
        /// True if the curve is editable.
        /// </summary>
        private bool _IsEditable;
        /// <summary>
        /// No method of this class reads or sets this flag.
        /// </summary>
        public bool IsEditable
        {
            get => _IsEditable;
            set => SetProperty(ref _IsEditable, value);
        }

        // The config item to associate with the view model.
        public ConfigItem? Config { set; get; }

        // The model associated with the view model.
        private ConfigModel? Model;

        /// <summary>
        /// Loads the stored config into the view.
        /// </summary>
        public void Load()
        {
            // If the config is not null.
            if (Config != null)
            {
                // Get the model associated with the config.
                Model = Repository.Get(Config.Id);

                // If the model is not null.
                if (Model != null)
                {
                    // Unpack reads the same packed format that Save produces with Pack.
                    var data = new PedalsConfigData();
                    data.Unpack(Model.Value);

                    // Only a stored 1 counts as reversed; any other value shows as not reversed.
                    IsClutchReverse = data.ClutchReverse == 1;
                    IsBrakeReverse = data.BrakeReverse == 1;
                    IsThrottleReverse = data.ThrottleReverse == 1;

                    // Dividing by the double 65535.0 gives a fraction instead of integer division;
                    // for example a stored X of 65535 becomes 1.0 and 0 stays 0.
                    ClutchCurve.Point1 = new Point(data.ClutchCurve.Point1.X / 65535.0, data.ClutchCurve.Point1.Y / 65535.0);
                    ClutchCurve.Point2 = new Point(data.ClutchCurve.Point2.X / 65535.0, data.ClutchCurve.Point2.Y / 65535.0);
                    ClutchCurve.Point3 = new Point(data.ClutchCurve.Point3.X / 65535.0, data.ClutchCurve.Point3.Y / 65535.0);
                    ClutchCurve.Point4 = new Point(data.ClutchCurve.Point4.X / 65535.0, data.ClutchCurve.Point4.Y / 65535.0);

                    BrakeCurve.Point1 = new Point(data.BrakeCurve.Point1.X / 65535.0, data.BrakeCurve.Point1.Y / 65535.0);
                    BrakeCurve.Point2 = new Point(data.BrakeCurve.Point2.X / 65535.0, data.BrakeCurve.Point2.Y / 65535.0);
                    BrakeCurve.Point3 = new Point(data.BrakeCurve.Point3.X / 65535.0, data.BrakeCurve.Point3.Y / 65535.0);
                    BrakeCurve.Point4 = new Point(data.BrakeCurve.Point4.X / 65535.0, data.BrakeCurve.Point4.Y / 65535.0);

                    ThrottleCurve.Point1 = new Point(data.ThrottleCurve.Point1.X / 65535.0, data.ThrottleCurve.Point1.Y / 65535.0);
                    ThrottleCurve.Point2 = new Point(data.ThrottleCurve.Point2.X / 65535.0, data.ThrottleCurve.Point2.Y / 65535.0);
                    ThrottleCurve.Point3 = new Point(data.ThrottleCurve.Point3.X / 65535.0, data.ThrottleCurve.Point3.Y / 65535.0);
                    ThrottleCurve.Point4 = new Point(data.ThrottleCurve.Point4.X / 65535.0, data.ThrottleCurve.Point4.Y / 65535.0);

                    // As in SetData: the setters above set IsChanged; the view counts as unedited.
                    IsChanged = false;
                }
            }
        }

        /// <summary>
        /// Called when the view is saved.
        /// </summary>
        /// <returns>0 on success, non-zero error code otherwise.</returns>
        public int Save()
        {
            // If the data changed.
            if (IsChanged)
            {
                // If model is null.
                if (Model == null)
                {
                    // Return the error code.
                    return 1;
                }
                else
                {
                    // Create the data from the view.
                    var data = new PedalsConfigData
                    {
                        ClutchReverse = IsClutchReverse ? 1 : 0,
                        BrakeReverse = IsBrakeReverse ? 1 : 0,
                        ThrottleReverse = IsThrottleReverse ? 1 : 0
                    };

                    // Scale and set the values for each curve.
                    data.ClutchCurve.Point1 = new((int)(ClutchCurve.Point1.X * 65535), (int)(ClutchCurve.Point1.Y * 65535));
                    // The cast truncates toward zero, so 0.5 becomes 32767.5 and is stored as
                    // 32767, and 1.0 becomes 65535.
                    data.ClutchCurve.Point2 = new((int)(ClutchCurve.Point2.X * 65535), (int)(ClutchCurve.Point2.Y * 65535));
                    data.ClutchCurve.Point3 = new((int)(ClutchCurve.Point3.X * 65535), (int)(ClutchCurve.Point3.Y * 65535));
                    data.ClutchCurve.Point4 = new((int)(ClutchCurve.Point4.X * 65535), (int)(ClutchCurve.Point4.Y * 65535));
                    data.BrakeCurve.Point1 = new((int)(BrakeCurve.Point1.X * 65535), (int)(BrakeCurve.Point1.Y * 65535));
                    data.BrakeCurve.Point2 = new((int)(BrakeCurve.Point2.X * 65535), (int)(BrakeCurve.Point2.Y * 65535));
                    data.BrakeCurve.Point3 = new((int)(BrakeCurve.Point3.X * 65535), (int)(BrakeCurve.Point3.Y * 65535));
                    data.BrakeCurve.Point4 = new((int)(BrakeCurve.Point4.X * 65535), (int)(BrakeCurve.Point4.Y * 65535));
                    data.ThrottleCurve.Point1 = new((int)(ThrottleCurve.Point1.X * 65535), (int)(ThrottleCurve.Point1.Y * 65535));
                    data.ThrottleCurve.Point2 = new((int)(ThrottleCurve.Point2.X * 65535), (int)(ThrottleCurve.Point2.Y * 65535));
                    data.ThrottleCurve.Point3 = new((int)(ThrottleCurve.Point3.X * 65535), (int)(ThrottleCurve.Point3.Y * 65535));
                    data.ThrottleCurve.Point4 = new((int)(ThrottleCurve.Point4.X * 65535), (int)(ThrottleCurve.Point4.Y * 65535));

                    // Pack the data into the model.
                    Model.Value = data.Pack();
                    // ModifyDate is refreshed to Unix seconds in UTC on each write.
                    Model.ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                    // Update the model.
                    Repository.Update(Model);
                }
            }

            // Also returned when nothing changed, so 0 does not mean a write took place; IsChanged
            // stays true after an update, so a later Save writes again.
            return 0;
        }

        /// <summary>
        /// Sets the view.
        /// </summary>
        /// <param name="data">The config data.</param>
        public void SetData(PedalsConfigData data)
        {
            // Does not read or change Model or the repository; only the view properties are
            // replaced.
            IsClutchReverse = data.ClutchReverse == 1;
            IsBrakeReverse = data.BrakeReverse == 1;
            IsThrottleReverse = data.ThrottleReverse == 1;

            ClutchCurve.Point1 = new Point(data.ClutchCurve.Point1.X / 65535.0, data.ClutchCurve.Point1.Y / 65535.0);
            ClutchCurve.Point2 = new Point(data.ClutchCurve.Point2.X / 65535.0, data.ClutchCurve.Point2.Y / 65535.0);
            ClutchCurve.Point3 = new Point(data.ClutchCurve.Point3.X / 65535.0, data.ClutchCurve.Point3.Y / 65535.0);
            ClutchCurve.Point4 = new Point(data.ClutchCurve.Point4.X / 65535.0, data.ClutchCurve.Point4.Y / 65535.0);

            BrakeCurve.Point1 = new Point(data.BrakeCurve.Point1.X / 65535.0, data.BrakeCurve.Point1.Y / 65535.0);
            BrakeCurve.Point2 = new Point(data.BrakeCurve.Point2.X / 65535.0, data.BrakeCurve.Point2.Y / 65535.0);
            BrakeCurve.Point3 = new Point(data.BrakeCurve.Point3.X / 65535.0, data.BrakeCurve.Point3.Y / 65535.0);
            BrakeCurve.Point4 = new Point(data.BrakeCurve.Point4.X / 65535.0, data.BrakeCurve.Point4.Y / 65535.0);

            ThrottleCurve.Point1 = new Point(data.ThrottleCurve.Point1.X / 65535.0, data.ThrottleCurve.Point1.Y / 65535.0);
            ThrottleCurve.Point2 = new Point(data.ThrottleCurve.Point2.X / 65535.0, data.ThrottleCurve.Point2.Y / 65535.0);
            ThrottleCurve.Point3 = new Point(data.ThrottleCurve.Point3.X / 65535.0, data.ThrottleCurve.Point3.Y / 65535.0);
            ThrottleCurve.Point4 = new Point(data.ThrottleCurve.Point4.X / 65535.0, data.ThrottleCurve.Point4.Y / 65535.0);

            // The reverse setters above may have set IsChanged, and resetting it keeps supplied
            // data from counting as an edit, so a later Save skips writing until something sets
            // IsChanged again.
            IsChanged = false;
        }

        /// <summary>
        /// Builds the config data from the view.
        /// </summary>
        /// <returns>The config data.</returns>
        public PedalsConfigData GetData()
        {
            // The nested ClutchCurve = { ... } form is an object initializer without new, so it
            // assigns points into the curve object the new PedalsConfigData already holds instead
            // of replacing it; scaling matches Save, e.g. 0.25 becomes 16383.
            return new PedalsConfigData
            {
                ClutchReverse = IsClutchReverse ? 1 : 0,
                BrakeReverse = IsBrakeReverse ? 1 : 0,
                ThrottleReverse = IsThrottleReverse ? 1 : 0,
                ClutchCurve =
                {
                    Point1 = new((int)(ClutchCurve.Point1.X * 65535), (int)(ClutchCurve.Point1.Y * 65535)),
                    Point2 = new((int)(ClutchCurve.Point2.X * 65535), (int)(ClutchCurve.Point2.Y * 65535)),
                    Point3 = new((int)(ClutchCurve.Point3.X * 65535), (int)(ClutchCurve.Point3.Y * 65535)),
                    Point4 = new((int)(ClutchCurve.Point4.X * 65535), (int)(ClutchCurve.Point4.Y * 65535)),
                },
                BrakeCurve =
                {
                    Point1 = new((int)(BrakeCurve.Point1.X * 65535), (int)(BrakeCurve.Point1.Y * 65535)),
                    Point2 = new((int)(BrakeCurve.Point2.X * 65535), (int)(BrakeCurve.Point2.Y * 65535)),
                    Point3 = new((int)(BrakeCurve.Point3.X * 65535), (int)(BrakeCurve.Point3.Y * 65535)),
                    Point4 = new((int)(BrakeCurve.Point4.X * 65535), (int)(BrakeCurve.Point4.Y * 65535)),
                },
                ThrottleCurve =
                {
                    Point1 = new((int)(ThrottleCurve.Point1.X * 65535), (int)(ThrottleCurve.Point1.Y * 65535)),
                    Point2 = new((int)(ThrottleCurve.Point2.X * 65535), (int)(ThrottleCurve.Point2.Y * 65535)),
                    Point3 = new((int)(ThrottleCurve.Point3.X * 65535), (int)(ThrottleCurve.Point3.Y * 65535)),
                    Point4 = new((int)(ThrottleCurve.Point4.X * 65535), (int)(ThrottleCurve.Point4.Y * 65535)),
                }
            };
        }
    }
}
