// Stand-in for Gameloop.Vdf (not served here): VdfConvert.Deserialize, the one member
// SteamGameDetector calls, handing the parsing on to ValveKeyValue.
using System.Text;
using Gameloop.Vdf.Linq;
using ValveKeyValue;

namespace Gameloop.Vdf;

public static class VdfConvert
{
    /// <summary>Parses KeyValues text into its root property; escape sequences such as \\ are read.</summary>
    public static VProperty Deserialize(string value)
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(value));
        var options = new KVSerializerOptions { HasEscapeSequences = true };
        return ToProperty(KVSerializer.Create(KVSerializationFormat.KeyValues1Text).Deserialize(stream, options));
    }

    private static VProperty ToProperty(KVObject kv) => new(kv.Name,
        kv.Value.ValueType == KVValueType.Collection ? new VObject(kv.Children.Select(ToProperty)) : new VValue((string)kv.Value));
}
