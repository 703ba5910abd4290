// Stand-in for Gameloop.Vdf.Linq (not served here): the token tree SteamGameDetector walks.
namespace Gameloop.Vdf.Linq;

public abstract class VToken
{
    /// <summary>The child value under key, or null when there is none (always for a scalar).</summary>
    public virtual VToken? this[object key] => null;

    public virtual IEnumerable<VToken> Children() => [];
}

/// <summary>A key and its value, scalar or object.</summary>
public class VProperty(string key, VToken value) : VToken
{
    public string Key { get; } = key;
    public VToken Value { get; } = value;
}

/// <summary>A braced block; its children are VProperty.</summary>
public class VObject(IEnumerable<VProperty> properties) : VToken
{
    private readonly List<VProperty> properties = [.. properties];

    /// <summary>Keys match regardless of case, as KeyValues keys do.</summary>
    public override VToken? this[object key] => properties.FirstOrDefault(p => string.Equals(p.Key, key as string, StringComparison.OrdinalIgnoreCase))?.Value;

    public override IEnumerable<VToken> Children() => properties;
}

/// <summary>A scalar; ToString gives its text.</summary>
public class VValue(string value) : VToken
{
    public override string ToString() => value;
}
