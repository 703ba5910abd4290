using System.Drawing;
using SimRaceTool.SDK;

namespace SimRaceTool.Tests;

public class DevicePropertyPackTests
{
    /// <summary>
    /// A settings write starts from the base's last reply: the bytes Pack does not set keep the
    /// base's values (for thresholds, byte 4 too); before any reply they are zero.
    /// </summary>
    [Fact]
    public void PackKeepsTheBytesOfTheLastReplyThatItDoesNotSet()
    {
        var reply = Enumerable.Repeat((byte)0xA5, 64).ToArray();
        byte[][] packed =
        [
            new MotorData().Pack(reply),
            new PedalsData().Pack(reply),
            new LightingData { Colors = [Color.Black] }.Pack(reply),
            new RpmThreshold { PercentList = [50] }.Pack(reply),
        ];

        Assert.All(packed, p => Assert.Equal(reply[57..], p[57..]));
        Assert.Equal(0xA5, packed[3][4]);
        Assert.Equal(0, new MotorData().Pack(null)[57]);
    }

    /// <summary>Colours past the 16 the report carries are not sent.</summary>
    [Fact]
    public void LightingPackSendsAtMostSixteenColours()
    {
        var packed = new LightingData { Colors = Enumerable.Repeat(Color.Red, 20).ToList() }.Pack(null);

        Assert.Equal(16, packed[8]);
        Assert.Equal(255, packed[55]);
        Assert.All(packed[58..], b => Assert.Equal(0, b));
    }

    /// <summary>The console's version follows its product id, at bytes 30 (minor) and 31 (major).</summary>
    [Fact]
    public void DeviceStateUnpackReadsTheConsoleVersionFromItsOwnBytes()
    {
        var report = new byte[64];
        (report[27], report[28], report[29], report[30], report[31]) = (1, 0x01, 0xA2, 4, 2);

        var state = new DeviceState().Unpack(report);

        Assert.Equal((true, 0xA201, new Version(2, 4)), (state.IsConsoleConnected, state.ConsoleProductId, state.ConsoleVersion));
    }

    /// <summary>Throttle, brake and clutch run 0 to 65535, past half travel too.</summary>
    [Fact]
    public void InputDataUnpackReadsThePedalAxesUnsigned()
    {
        var report = new byte[64];
        BitConverter.GetBytes((ushort)40000).CopyTo(report, 5);
        BitConverter.GetBytes((ushort)50000).CopyTo(report, 11);
        BitConverter.GetBytes((ushort)65535).CopyTo(report, 13);

        var input = new InputData().Unpack(report);

        Assert.Equal((40000, 50000, 65535), (input.Throttle, input.Brake, input.Clutch));
    }
}
