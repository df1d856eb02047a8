// Plain stand-in for the game's region display names.
public partial class Region
{
    private static readonly System.Collections.Generic.Dictionary<string, string> fullNames = new()
    {
        ["SU"] = "Outskirts", ["HI"] = "Industrial Complex", ["DS"] = "Drainage System", ["CC"] = "Chimney Canopy",
        ["GW"] = "Garbage Wastes", ["SH"] = "Shaded Citadel", ["SL"] = "Shoreline", ["SI"] = "Sky Islands",
        ["LF"] = "Farm Arrays", ["UW"] = "The Exterior", ["SS"] = "Five Pebbles", ["SB"] = "Subterranean",
    };

    /// <summary>
    /// The display name of a region code; "Unknown Region" for a code the stand-in has no name for.
    /// </summary>
    public static string GetRegionFullName(string regionCode, SlugcatStats.Name slugcat) =>
        regionCode != null && fullNames.TryGetValue(regionCode, out var name) ? name : "Unknown Region";
}
