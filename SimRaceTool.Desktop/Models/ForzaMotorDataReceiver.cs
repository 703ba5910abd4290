using System.Net;
using System.Net.Sockets;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Models;

internal class ForzaMotorDataReceiver : GameDataReceiver
{
    private readonly UdpClient UDP = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 20777));
    private readonly CancellationTokenSource cts = new CancellationTokenSource();

    public override async void Start()
    {
        while (!cts.IsCancellationRequested)
        {
            try
            {
                var result = await UDP.ReceiveAsync(cts.Token);
                var data = result.Buffer;
                // A datagram too short for the last field read (the gear, 307), such as the sled
                // format, is skipped.
                if (data.Length > 307)
                {
                    Data.MaxRPM = (short)BitConverter.ToSingle(data, 8);                                // Max RPM
                    Data.EngineRPM = (short)BitConverter.ToSingle(data, 16);                            // Current Engine RPM
                    // This layout puts speed at offset 244, not 256 as in Forza5DataReceiver, so
                    // offsets cannot be shared between the two receivers.
                    Data.Speed = (short)(BitConverter.ToSingle(data, 244) * 3.6f);                      // Speed
                    Data.BestTime = BitConverter.ToSingle(data, 284) * 1000f;                           // BestLap
                    Data.LastTime = BitConverter.ToSingle(data, 288) * 1000f;                           // LastLap
                    Data.LapTime = BitConverter.ToSingle(data, 292) * 1000f;                            // CurrentLap
                    // A 16-bit lap number narrowed to a byte, so lap 300 shows as 44.
                    Data.Lap = (byte)BitConverter.ToUInt16(data, 300);                                  // LapNumber
                    Data.Position = data[302];                                                          // RacePosition
                    // Gear 0 is reverse, sent on as 255, as in the Horizon receivers.
                    Data.Gear = data[307] == 0 ? (byte)255 : data[307];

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
        // Cancelling first makes the pending ReceiveAsync throw OperationCanceledException, so the
        // loop exits. Disposing the source before cancelling would throw instead.
        cts.Cancel();
        cts.Dispose();
        UDP.Close();
        UDP.Dispose();
    }
}
