/*
 * Shows the pedal unit's connection, live clutch, brake and throttle positions, and each axis's
 * reverse flag and response curve, and writes edits back to the device. Each axis is a
 * PedalsItemModel whose CurveValues hold points between 0 and 1. SetPedals fills them from the
 * device's PedalsData by keeping the low 16 bits and dividing by 65535, and WriteCommand scales
 * them back up and calls WritePedalsData. OnStart subscribes to device events and then reads once,
 * and OnStop unsubscribes. The connection flag comes from the motor state's PedalsConnection, so
 * it refreshes on connection events and on MOTOR_STATE changes.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using SimRaceTool.Desktop.Data;
using SimRaceTool.Desktop.Models;
using SimRaceTool.SDK;
using System;
using System.Windows;
using System.Windows.Input;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class PedalsViewModel : BindableBase
    {
        /// <summary>
        /// Used only by InsertPedalsConfig.
        /// </summary>
        private readonly ConfigRepository Repository = new ConfigRepository();

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public ICommand WriteCommand { set; get; }

        private bool _IsConnected;
        public bool IsConnected
        {
            get => _IsConnected;
            set => SetProperty(ref _IsConnected, value);
        }

        /// <summary>
        /// SetPedals and WriteCommand write into these models' CurveValues by index, so the number
        /// of points comes from each PedalsItemModel.
        /// </summary>
        public PedalsItemModel ClutchModel { set; get; } = new PedalsItemModel();
        public PedalsItemModel BrakeModel { set; get; } = new PedalsItemModel();
        public PedalsItemModel ThrottleModel { set; get; } = new PedalsItemModel();

        public PedalsViewModel()
        {
            // Logic to write the pedal configuration data following some changes
            WriteCommand = new DelegateCommand(() =>
            {
                // Populate the object.
                PedalsData data = DeviceManager.Instance.GetPedalsData();

                // With no pedals data available nothing is written and the command reports
                // nothing.
                if (data != null)
                {
                    data.ClutchReverse = ClutchModel.IsReversed ? 1 : 0;
                    data.BrakeReverse = BrakeModel.IsReversed ? 1 : 0;
                    data.ThrottleReverse = ThrottleModel.IsReversed ? 1 : 0;

                    // CurveValues.Count sets how many points are sent, so each device curve must
                    // have at least that many entries.
                    for (int i = 0; i < ClutchModel.CurveValues.Count; i++)
                    {
                        // Truncating cast: a curve value of 0.25 gives 16383.75 and is sent as
                        // 16383.
                        int x = (int)(ClutchModel.CurveValues[i].X * 65535.0);
                        int y = (int)(ClutchModel.CurveValues[i].Y * 65535.0);
                        data.ClutchCurve[i] = new System.Drawing.Point(x, y);
                    }

                    for (int i = 0; i < BrakeModel.CurveValues.Count; i++)
                    {
                        int x = (int)(BrakeModel.CurveValues[i].X * 65535.0);
                        int y = (int)(BrakeModel.CurveValues[i].Y * 65535.0);
                        data.BrakeCurve[i] = new System.Drawing.Point(x, y);
                    }

                    for (int i = 0; i < ThrottleModel.CurveValues.Count; i++)
                    {
                        int x = (int)(ThrottleModel.CurveValues[i].X * 65535.0);
                        int y = (int)(ThrottleModel.CurveValues[i].Y * 65535.0);
                        data.ThrottleCurve[i] = new System.Drawing.Point(x, y);
                    }

                    // Write the data.
                    DeviceManager.Instance.WritePedalsData(data);
                }
            });

        }

        public void OnStart()
        {
            // Subscribe the events.
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;

            // Set device state.
            SetState();

            // Set pedals.
            SetPedals();
        }

        /// <summary>
        /// The state argument is ignored; the pedals connection is re-read from the motor state.
        /// </summary>
        private void DeviceConnectionChanged(DeviceConnectionState state)
        {
            // Set device state.
            SetState();
        }

        //设备属性改变
        private void DevicePropertyChanged(DeviceProperty property)
        {
            // MOTOR_STATE is handled because the pedals connection flag is part of the motor
            // state; MOTOR_DATA and all other values are ignored.
            switch (property)
            {
                case DeviceProperty.MOTOR_STATE:
                    // Set device state.
                    SetState();
                    break;

                case DeviceProperty.PEDALS_INPUT:
                    // Set input.
                    var input = DeviceManager.Instance.GetPedalsInput();
                    if(input != null) {
                        // Raw positions run 0 to 65535 and are shown as fractions, e.g. 32768
                        // gives about 0.5.
                        ThrottleModel.InputValue = input.Throttle / 65535.0;
                        BrakeModel.InputValue = input.Brake / 65535.0;
                        ClutchModel.InputValue = input.Clutch / 65535.0;
                    }
                    break;
            }
        }

        public void OnStop()
        {
            // Unsubscribe the events.
            DeviceManager.Instance.DeviceConnectionChanged -= DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged -= DevicePropertyChanged;
        }

        private void SetState()
        {
            //连接状态
            var state = DeviceManager.Instance.GetMotorState();
            if (state != null)
            {
                // A PedalsConnection of 1 or 2 counts as connected and any other value does not;
                // when the motor state is null IsConnected keeps its previous value.
                IsConnected = state.PedalsConnection == 1 || state.PedalsConnection == 2;
            }
        }

        private void SetPedals()
        {
            //设备数据
            PedalsData? data = DeviceManager.Instance.GetPedalsData();
            if (data != null)
            {
                ClutchModel.IsReversed = data.ClutchReverse == 1;
                BrakeModel.IsReversed = data.BrakeReverse == 1;
                ThrottleModel.IsReversed = data.ThrottleReverse == 1;

                for (int i = 0; i < ClutchModel.CurveValues.Count; i++)
                {
                    var point = data.ClutchCurve[i];
                    // The mask keeps only the low 16 bits, so every result lies between 0 and 1;
                    // for example -1 becomes 65535 and gives 1.0, and 65536 becomes 0.
                    double x = (point.X & 0xFFFF) / 65535.0;
                    double y = (point.Y & 0xFFFF) / 65535.0;
                    ClutchModel.CurveValues[i] = new Point(x, y);
                }

                for (int i = 0; i < BrakeModel.CurveValues.Count; i++)
                {
                    var point = data.BrakeCurve[i];
                    double x = (point.X & 0xFFFF) / 65535.0;
                    double y = (point.Y & 0xFFFF) / 65535.0;
                    BrakeModel.CurveValues[i] = new Point(x, y);
                }

                for (int i = 0; i < ThrottleModel.CurveValues.Count; i++)
                {
                    var point = data.ThrottleCurve[i];
                    double x = (point.X & 0xFFFF) / 65535.0;
                    double y = (point.Y & 0xFFFF) / 65535.0;
                    ThrottleModel.CurveValues[i] = new Point(x, y);
                }
            }
        }

        private void Update()
        { 
        
        }

        /// <summary>
        /// Returns 0 on success, 1 for a null or empty name, 2 when a pedals config of that name
        /// exists and 3 when no pedals data is available, checked in that order.
        /// </summary>
        public int InsertPedalsConfig(string name)
        {
            if (string.IsNullOrEmpty(name)) return 1;
            
            //重名验证
            var list = Repository.GetAll((int)ConfigType.PedalsConfig, name);
            if (list.Count > 0) return 2;

            //设备数据
            var data = DeviceManager.Instance.GetPedalsData();
            if (data == null) return 3;

            // Curve coordinates are copied as the device reports them, without scaling to 0 to 1
            // or masking, and only entries 0 to 3 of each curve are read; ProductId is the motor
            // state's PedalsPID, or 0 when the state is null.
            var model = new ConfigModel()
            {
                Name = name,
                Type = (int)ConfigType.PedalsConfig,
                Value = new PedalsConfigData
                {
                    ThrottleReverse = data.ThrottleReverse,
                    BrakeReverse = data.BrakeReverse,
                    ClutchReverse = data.ClutchReverse,
                    ThrottleCurve = new ResponseCurve()
                    {
                        Point1 = new Point(data.ThrottleCurve[0].X, data.ThrottleCurve[0].Y),
                        Point2 = new Point(data.ThrottleCurve[1].X, data.ThrottleCurve[1].Y),
                        Point3 = new Point(data.ThrottleCurve[2].X, data.ThrottleCurve[2].Y),
                        Point4 = new Point(data.ThrottleCurve[3].X, data.ThrottleCurve[3].Y)
                    },
                    BrakeCurve = new ResponseCurve()
                    {
                        Point1 = new Point(data.BrakeCurve[0].X, data.BrakeCurve[0].Y),
                        Point2 = new Point(data.BrakeCurve[1].X, data.BrakeCurve[1].Y),
                        Point3 = new Point(data.BrakeCurve[2].X, data.BrakeCurve[2].Y),
                        Point4 = new Point(data.BrakeCurve[3].X, data.BrakeCurve[3].Y)
                    },
                    ClutchCurve = new ResponseCurve()
                    {
                        Point1 = new Point(data.ClutchCurve[0].X, data.ClutchCurve[0].Y),
                        Point2 = new Point(data.ClutchCurve[1].X, data.ClutchCurve[1].Y),
                        Point3 = new Point(data.ClutchCurve[2].X, data.ClutchCurve[2].Y),
                        Point4 = new Point(data.ClutchCurve[3].X, data.ClutchCurve[3].Y)
                    }
                }.Pack(),
                ModifyDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ProductId = DeviceManager.Instance.GetMotorState()?.PedalsPID ?? 0,
            };
            // The insert's outcome is not checked; 0 is returned once it returns.
            Repository.Insert(model);

            return 0;
        }
    }
}
