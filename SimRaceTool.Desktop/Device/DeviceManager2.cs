/*
 * Singleton that follows the main wheel base through SimApi and mirrors its state, settings and
 * live input as bindable properties. The constructor registers vendor and product filters and
 * subscribes to SimApi's connection and input events. When a working device connects, it records
 * the release number, waits one second, reads every settings block, then starts a timer that polls
 * the device state each second. Each Read method asks SimApi for one block and replaces the
 * matching property only when the callback returns the expected type. Each Write method sends the
 * property's current value back, so edits go into these objects first and are then written.
 * SearchDevice also drives the shift and handbrake singletons, so a single call searches for all
 * three devices.
 */
using Prism.Mvvm;
using System.Timers;
using SimRaceTool.SDK;
using static SimRaceTool.SDK.Interface.SimApi;
using SimRaceTool.SDK.Interface;

namespace SimRaceTool.Desktop.Device
{
    internal class DeviceManager2 : BindableBase
    {
        /// <summary>
        /// The factory runs on the first access to Instance, so the filters and event handlers
        /// below are registered then, and only once.
        /// </summary>
        private static readonly Lazy<DeviceManager2> Lazy = new(() => { return new DeviceManager2(); });
        public static DeviceManager2 Instance => Lazy.Value;

        /// <summary>
        /// Interval of 1000 ms; its Elapsed handler runs on a thread-pool thread, so the state
        /// reads it triggers raise PropertyChanged off the UI thread.
        /// </summary>
        public readonly System.Timers.Timer StateTimer = new(1000);
        private bool _IsWorkingDeviceConnected = false;
        private bool _IsUpgradeDeviceConnected = false;
        private DeviceState _DeviceState = new();
        private InputData _InputData = new();
        private MotorParameters _MotorParameters = new();
        private WheelLightings _ButtonLightings = new();
        private WheelLightings _RpmLightings = new();
        private RpmSettings _RpmSettings = new();
        private PedalsCurve _PedalsCurve = new();
        private bool _IsDirectDriveMotor = true;
        private int _ReleaseNumber = 0;

        public bool IsWorkingDeviceConnected { get => _IsWorkingDeviceConnected; set => SetProperty(ref _IsWorkingDeviceConnected, value); }
        public bool IsUpgradeDeviceConnected { get => _IsUpgradeDeviceConnected; set => SetProperty(ref _IsUpgradeDeviceConnected, value); }
        public DeviceState DeviceState { get => _DeviceState; set => SetProperty(ref _DeviceState, value); }
        public InputData InputData { get => _InputData; set => SetProperty(ref _InputData, value); }
        public MotorParameters MotorParameters { get => _MotorParameters; set => SetProperty(ref _MotorParameters, value); }
        public WheelLightings ButtonLightings { get => _ButtonLightings; set => SetProperty(ref _ButtonLightings, value); }
        public WheelLightings RpmLightings { get => _RpmLightings; set => SetProperty(ref _RpmLightings, value); }
        public RpmSettings RpmSettings { get => _RpmSettings; set => SetProperty(ref _RpmSettings, value); }
        public PedalsCurve PedalsCurve { get => _PedalsCurve; set => SetProperty(ref _PedalsCurve, value); }
        public bool IsDirectDriveMotor { get => _IsDirectDriveMotor; set => SetProperty(ref _IsDirectDriveMotor, value); }
        public int ReleaseNumber { get => _ReleaseNumber; set => SetProperty(ref _ReleaseNumber, value); }

        /// <summary>
        /// The type given with each id decides which connection flag the handler below sets; most
        /// working ids are registered next to an upgrade id, and the last three have none.
        /// </summary>
        private DeviceManager2()
        {
            // 添加设备过滤器
            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16387 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16386 }, DeviceType.UpgradeDevice);

            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16399 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16398 }, DeviceType.UpgradeDevice);

            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16397 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16396 }, DeviceType.UpgradeDevice);

            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40961 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40960 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40963 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40962 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40965 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40964 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40967 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40966 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40969 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40968 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40971 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40970 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40973 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40972 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40975 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40974 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40977 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40976 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40979 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40978 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40981 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40980 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40983 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40982 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40985 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 40984 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16395 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 14054, PID = 16394 }, DeviceType.UpgradeDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 55826 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 55828 }, DeviceType.WorkingDevice);
            AddDeviceFilter(new DeviceFilter { VID = 4607, PID = 16387 }, DeviceType.WorkingDevice);

            // A working device sets its flag before any reads, so bindings see the connection at
            // once; on disconnect the release number and state are reset and polling stops. For
            // the upgrade device only the flag is mirrored.
            DeviceConnectionChanged += async (type, connected) =>
            {
                // 处理工作设备连接状态
                if (type == DeviceType.WorkingDevice)
                {
                    IsWorkingDeviceConnected = connected;

                    if (connected)
                    {
                        // 读取设备信息
                        DeviceProperties properties = GetDeviceProperties();

                        if (properties != null)
                        {
                            // With null properties, ReleaseNumber keeps its old value, which is 0
                            // after any earlier disconnect.
                            ReleaseNumber = properties.ReleaseNumber;
                        }

                        // 等待一秒钟
                        await Task.Delay(1000);
                        // A disconnect during the pause leaves nothing to read or poll.
                        if (!IsWorkingDeviceConnected) return;

                        // 读取基础设置
                        ReadDeviceState();
                        ReadPedalsCurve();
                        // This read uses whatever scheme DeviceState holds when it is called; if
                        // the state read above finishes later with a different scheme, the
                        // ReadDeviceState callback reads the lightings again.
                        ReadButtonLightings();
                        ReadRpmLightings();
                        ReadRpmSettings();
                        ReadMotorParameters();

                        // 启动状态定时器
                        StateTimer.Start();
                    }
                    else
                    {
                        ReleaseNumber = 0;
                        // A fresh DeviceState puts the scheme back to its default, so the first
                        // state read after a reconnect is compared against that default.
                        DeviceState = new();
                        StateTimer.Stop();
                    }
                }

                // 处理升级设备连接状态
                if (type == DeviceType.UpgradeDevice)
                {
                    IsUpgradeDeviceConnected = connected;
                }
            };

            // Each input event replaces InputData as a whole, and PropertyChanged fires whenever
            // SetProperty finds the new value unequal to the current one.
            SimApi.DeviceInput += (input) =>
            {
                InputData = input;
            };

            StateTimer.Elapsed += (object? o, ElapsedEventArgs e) =>
            {
                ReadDeviceState();
            };
            // Setting Enabled starts the timer and Stop halts it again, so it stays idle until the
            // connect handler starts it.
            StateTimer.AutoReset = true;
            StateTimer.Enabled = true;
            StateTimer.Stop();
        }

        /// <summary>
        /// Results do not come back from this call: the main device reports through
        /// DeviceConnectionChanged, and the other two through their own IsConnected.
        /// </summary>
        public void SearchDevice()
        {
            SimApi.SearchDevice(DeviceType.WorkingDevice);
            SimApi.SearchDevice(DeviceType.UpgradeDevice);
            ShiftDevice.Instance.SearchDevice();
            HandbrakeDevice.Instance.SearchDevice();
        }

        private void ReadDeviceState()
        {
            SimApi.ReadDeviceState(o =>
            {
                if (o is DeviceState state)
                {
                    // The scheme is compared before the assignment, because afterwards old and new
                    // are the same object. For example, stored scheme 1 and reported scheme 2 lead
                    // to a fresh read of the lightings for scheme 2.
                    bool schemeChanged = DeviceState.ButtonLightScheme != state.ButtonLightScheme;
                    DeviceState = state;
                    if (schemeChanged) ReadButtonLightings();
                }
            });
        }

        public void ReadMotorParameters()
        {
            SimApi.ReadMotorParameters(o =>
            {
                if (o is MotorParameters parameters)
                {
                    MotorParameters = parameters;
                }
            });
        }

        public void ReadButtonLightings()
        {
            // The scheme comes from the current DeviceState, so that state must be read first to
            // get the matching block.
            SimApi.ReadButtonLightings(DeviceState.ButtonLightScheme, o =>
            {
                if (o is WheelLightings lightings)
                {
                    ButtonLightings = lightings;
                }

                // This runs whether or not a WheelLightings arrived, so Scheme is zeroed on
                // whichever object ButtonLightings holds; the scheme in use stays in
                // DeviceState.ButtonLightScheme.
                ButtonLightings.Scheme = 0;
            });
        }

        public void ReadRpmLightings()
        {
            SimApi.ReadRpmLightings(o =>
            {
                if (o is WheelLightings lightings)
                {
                    RpmLightings = lightings;
                }
            });
        }

        public void ReadRpmSettings()
        {
            SimApi.ReadRpmSettings(o =>
            {
                if (o is RpmSettings settings)
                {
                    RpmSettings = settings;
                }
            });
        }

        public void ReadPedalsCurve()
        {
            SimApi.ReadPedalsCurve(o =>
            {
                if (o is PedalsCurve curve)
                {
                    PedalsCurve = curve;
                }
            });
        }

        /// <summary>
        /// Each Write sends the whole current block, not only changed fields; update or replace the
        /// property first, then call the matching Write.
        /// </summary>
        public void WriteMotorParameters()
        {
            SimApi.WriteMotorParameter(MotorParameters);
        }

        public void WriteButtonLightings()
        {
            SimApi.WriteButtonLightings(ButtonLightings);
        }

        public void WriteRpmLightings()
        {
            SimApi.WriteRpmLightings(RpmLightings);
        }

        public void WriteRpmSettings()
        {
            SimApi.WriteRpmSettings(RpmSettings);
        }

        public void WritePedalsCurve()
        {
            SimApi.WritePedalsCurve(PedalsCurve);
        }

        /// <summary>
        /// Unlike the other writes, this one sends data from the caller instead of a stored
        /// property.
        /// </summary>
        public void WriteGameData(GameData data)
        {
            SimApi.WriteGameData(data);
        }

        /// <summary>
        /// This class does not record whether calibration is active, so keeping Enter and Exit
        /// calls matched is up to the caller.
        /// </summary>
        public void EnterCenterCalibration()
        {
            SimApi.EnterCenterCalibration();
        }

        public void ExitCenterCalibration()
        {
            SimApi.ExitCenterCalibration();
        }

        /// <summary>
        /// The paddles pair forwards to SimApi's Peddles-named methods.
        /// </summary>
        public void EnterPaddlesCalibration()
        {
            SimApi.EnterPeddlesCalibration();
        }

        public void ExitPaddlesCalibration()
        {
            SimApi.ExitPeddlesCalibration();
        }
    }
}
