using SimRaceTool.SDK;
using System.Net;
using System.Net.Sockets;

namespace SimRaceTool.Desktop.Models
{
    internal class WrcDataReceiver : GameDataReceiver
    {
        /// <summary>
        /// Binding happens in the field initializer, so constructing a receiver throws a
        /// SocketException if the port is already taken.
        /// </summary>
        private readonly UdpClient UDP = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 20777));
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        public override async void Start()
        {
            // 修改配置文件
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\My Games\WRCG\UserSettings.cfg";

                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);

                    // Every line starting with one of the three keys is rewritten, duplicates
                    // included; keys missing from an existing file are not added.
                    for (int i = lines.Length - 1; i >= 0; i--)
                    {
                        string line = lines[i];

                        if (line.StartsWith("WRC.Telemetry.TelemetryAdress"))
                        {
                            lines[i] = "WRC.Telemetry.TelemetryAdress = \"127.0.0.1\";";
                        }

                        if (line.StartsWith("WRC.Telemetry.EnableTelemetry"))
                        {
                            lines[i] = "WRC.Telemetry.EnableTelemetry = true;";
                        }

                        if (line.StartsWith("WRC.Telemetry.TelemetryPort"))
                        {
                            lines[i] = "WRC.Telemetry.TelemetryPort = 20777;";
                        }
                    }

                    File.WriteAllLines(path, lines);
                }
                else
                {
                    // If the My Games\WRCG folder does not exist, this throws into the empty catch
                    // and listening starts anyway.
                    File.Create(path).Close();
                    File.WriteAllLines(path, [
                        "WRC.Telemetry.TelemetryRate = 60;",
                        "WRC.Telemetry.TelemetryAdress = \"127.0.0.1\";",
                        "WRC.Telemetry.EnableTelemetry = true;",
                        "WRC.Telemetry.TelemetryPort = 20777;"
                    ]);
                }
            }
            catch (Exception) { }

            // Only cancellation is caught; any other exception from receiving or parsing ends the
            // loop by leaving Start.
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // 接收数据
                    UdpReceiveResult result = await UDP.ReceiveAsync(cts.Token);

                    // 解析数据
                    byte[] data = result.Buffer;

                    // Fields are read as floats at fixed byte offsets. Lap time goes from seconds
                    // to milliseconds (1.5 s gives 1500), and speed from m/s to km/h (25 m/s gives
                    // 90). A datagram too short for the last float (at 252) is skipped.
                    if (data.Length >= 256)
                    {
                        // 当前圈时
                        Data.LapTime = BitConverter.ToSingle(data, 4) * 1000;

                        // 当前速度
                        Data.Speed = (short)(BitConverter.ToSingle(data, 28) * 3.6f);

                        // 当前档位
                        Data.Gear = (byte)BitConverter.ToSingle(data, 132);

                        // 当前转速
                        Data.EngineRPM = (short)BitConverter.ToSingle(data, 148);

                        // 最大转速
                        Data.MaxRPM = (short)BitConverter.ToSingle(data, 252);

                        // 提交数据
                        DataReceived?.Invoke(Data);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        public override void Stop()
        {
            // Cancelling first makes the pending ReceiveAsync end with OperationCanceledException,
            // so the loop breaks before the socket is closed.
            cts.Cancel();
            cts.Dispose();
            UDP.Close();
            UDP.Dispose();
        }
    }
}
