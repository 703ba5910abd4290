/*
 * Listens for UDP datagrams on loopback port 20777, copies values read at fixed byte offsets into
 * the inherited GameData object and raises DataReceived with it. Start loops until Stop cancels
 * the token, which ends the pending receive with OperationCanceledException and breaks the loop.
 */
using System.Net;
using System.Net.Sockets;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Models;

internal class Forza5DataReceiver : GameDataReceiver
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
                // A datagram too short for the last field read (the gear, 319) is skipped.
                if (data.Length > 319)
                {
                    // Floats are scaled by 1000, so 1.5 is stored as 1500.
                    Data.LapTime = BitConverter.ToSingle(data, 304) * 1000f;
                    Data.Speed = (short)(BitConverter.ToSingle(data, 256) * 3.6f);
                    // A raw gear byte of 0 becomes 255; other values pass through unchanged.
                    Data.Gear = data[319] == 0 ? (byte)255 : data[319];
                    Data.Lap = data[312];
                    Data.EngineRPM = (short)BitConverter.ToSingle(data, 16);
                    Data.Position = data[314];
                    Data.LastTime = BitConverter.ToSingle(data, 300) * 1000f;
                    Data.MaxRPM = (short)BitConverter.ToSingle(data, 8);

                    // Handlers get the same object each time, and the next datagram overwrites it.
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
        cts.Cancel();
        cts.Dispose();
        UDP.Close();
        UDP.Dispose();
    }
}
