/*
 * Receives UDP datagrams on loopback port 20777 on a thread-pool task, so Start returns at once.
 * Datagrams of exactly 324 bytes are reinterpreted as a ForzaHorizon6Packet, selected fields are
 * copied into the inherited GameData object and DataReceived is raised with it. Stop cancels the
 * token and closes the socket; the loop ends on the cancel check or on a SocketException or
 * OperationCanceledException.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using SimRaceTool.Desktop.Models.Forza;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Models;

internal class Forza6DataReceiver : GameDataReceiver
{
    private readonly UdpClient UDP = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 20777));
    private readonly CancellationTokenSource cts = new CancellationTokenSource();

    public override void Start()
    {
        Task.Run(() =>
        {
            var sender = new IPEndPoint(IPAddress.Any, 0);
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Receive takes no token and blocks, so the cancel check only runs between
                    // datagrams.
                    var result = UDP.Receive(ref sender);
                    if (result.Length == 324)
                    {
                        var data = MemoryMarshal.Read<ForzaHorizon6Packet>(result);
                        // Times are scaled by 1000, so 1.5 becomes 1500; speed is scaled by 3.6,
                        // so 20 becomes 72.
                        Data.LapTime = data.CurrentLap * 1000f;
                        Data.Speed = (short)(data.Speed * 3.6f);
                        Data.Gear = data.Gear == 0 ? (byte)255 : data.Gear;
                        Data.Lap = (byte)data.LapNumber;
                        Data.EngineRPM = (short)data.CurrentEngineRpm;
                        Data.Position = data.RacePosition;
                        Data.LastTime = data.LastLap * 1000f;
                        Data.MaxRPM = (short)data.EngineMaxRpm;
                        DataReceived?.Invoke(Data);
                    }
                }
                catch (SocketException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        });
    }

    public override void Stop()
    {
        cts.Cancel();
        cts.Dispose();
        UDP.Close();
        UDP.Dispose();
    }
}
