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
}
