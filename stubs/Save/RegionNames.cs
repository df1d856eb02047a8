// Plain stand-in for the game's region display names.
public partial class Region
{
    private static readonly System.Collections.Generic.Dictionary<string, string> fullNames = new()
    {
        ["SU"] = "Green Edge", ["HI"] = "Iron Works", ["DS"] = "Deep Drains", ["CC"] = "High Chimneys",
        ["GW"] = "Scrap Flats", ["SH"] = "Dark Town", ["SL"] = "Lake Shore", ["SI"] = "Cloud Isles",
        ["LF"] = "Low Fields", ["UW"] = "Outer Wall", ["SS"] = "Core Works", ["SB"] = "Under Caves",
    };

    /// <summary>
    /// The display name of a region code; "Unknown Region" for a code the stand-in has no name for.
    /// </summary>
    public static string GetRegionFullName(string regionCode, SlugcatStats.Name slugcat) =>
        regionCode != null && fullNames.TryGetValue(regionCode, out var name) ? name : "Unknown Region";
}
