using System.Net;
using System.Net.Sockets;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Models;

/// <summary>
/// The F1 games' UDP telemetry (UDP formats 2022 to 2025: F1 22 to F1 25). Each packet holds one
/// kind of data for all 22 cars, little-endian and packed; the header names the player's car.
/// Speed, gear and revs come from car telemetry, the rev limit from car status, position, lap and
/// lap times (already in milliseconds) from lap data, the best lap from the player's session
/// history.
/// </summary>
internal class F1DataReceiver : GameDataReceiver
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
                if (Read(result.Buffer))
                {
                    DataReceived?.Invoke(Data);
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Copies the player's values of a packet into Data. Other packets, and packets too short for
    /// the player's entry, return false.
    /// </summary>
    private bool Read(byte[] data)
    {
        // Shorter than any packet: a header and the start of a session history.
        if (data.Length < 36) return false;
        int format = BitConverter.ToUInt16(data, 0);
        // From 2023 on the header adds the game year and an overall frame number: 29 bytes, not 24.
        bool f22 = format == 2022;
        int header = f22 ? 24 : 29;
        int player = data[f22 ? 22 : 27];
        switch (data[f22 ? 5 : 6])
        {
            case 2: // lap data: 43, 50 (2023) or 57 bytes a car
                int lapSize = f22 ? 43 : format == 2023 ? 50 : 57;
                int lap = header + player * lapSize;
                if (data.Length < lap + lapSize) return false;
                // Sector times, and from 2023 on the gaps to the cars ahead, come first.
                int position = lap + (f22 ? 24 : format == 2023 ? 30 : 32);
                Data.LastTime = BitConverter.ToUInt32(data, lap);
                Data.LapTime = BitConverter.ToUInt32(data, lap + 4);
                Data.Position = data[position];
                Data.Lap = data[position + 1];
                return true;
            case 6: // car telemetry: 60 bytes a car
                int car = header + player * 60;
                if (data.Length < car + 60) return false;
                Data.Speed = (short)BitConverter.ToUInt16(data, car);
                // Signed: reverse (-1) arrives as 255, neutral as 0.
                Data.Gear = data[car + 15];
                Data.EngineRPM = (short)BitConverter.ToUInt16(data, car + 16);
                return true;
            case 7: // car status: 47 or 55 bytes a car; the rev limit follows 5 bytes and 3 floats
                int status = header + player * (f22 ? 47 : 55);
                if (data.Length < status + 19) return false;
                Data.MaxRPM = (short)BitConverter.ToUInt16(data, status + 17);
                return true;
            case 11: // session history of one car: 7 bytes, then 11- or 14-byte laps
                int best = data[header + 3];
                int bestLap = header + 7 + (best - 1) * (f22 ? 11 : 14);
                if (data[header] != player || best == 0 || data.Length < bestLap + 4) return false;
                Data.BestTime = BitConverter.ToUInt32(data, bestLap);
                return true;
        }
        return false;
    }

    public override void Stop()
    {
        cts.Cancel();
        cts.Dispose();
        UDP.Close();
        UDP.Dispose();
    }
}
