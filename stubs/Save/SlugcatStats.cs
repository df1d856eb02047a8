// Plain stand-in for the game's character stats: the character names, their display names and story regions.
using System.Collections.Generic;
using MoreSlugcats;

public class SlugcatStats
{
    public SlugcatStats.Name name;
    public float generalVisibilityBonus;

    public SlugcatStats(SlugcatStats.Name slugcat, bool malnourished)
    {
        name = slugcat;
    }


    /// <summary>
    /// The name shown in menus: the character's name itself.
    /// </summary>
    public static string getSlugcatName(SlugcatStats.Name slugcat) => slugcat?.value ?? "";

    private static readonly string[] baseStoryRegions = { "SU", "HI", "SL", "SS", "SB" };

    /// <summary>
    /// Region codes of a character's story (the stand-in's own plain lists, of the regions it has world files for).
    /// </summary>
    public static string[] getSlugcatStoryRegions(SlugcatStats.Name slugcat)
    {
        if (slugcat == MoreSlugcatsEnums.SlugcatStatsName.Saint)
            return new[] { "SU", "HI", "SB", "SL" };
        if (slugcat == MoreSlugcatsEnums.SlugcatStatsName.Spear)
            return new[] { "SU", "HI", "SS", "SB" };
        return (string[])baseStoryRegions.Clone();
    }

    public class Name : ExtEnum<Name>
    {
        public static readonly Name White = new("White", true);
        public static readonly Name Yellow = new("Yellow", true);
        public static readonly Name Red = new("Red", true);


        public Name(string value, bool register = false) : base(value, register)
        {
        }
    }
}

namespace MoreSlugcats
{
    public static partial class MoreSlugcatsEnums
    {
        public class SlugcatStatsName
        {
            public static readonly SlugcatStats.Name Artificer = new("Artificer", true);
            public static readonly SlugcatStats.Name Rivulet = new("Rivulet", true);
            public static readonly SlugcatStats.Name Spear = new("Spear", true);
            public static readonly SlugcatStats.Name Saint = new("Saint", true);
        }
    }
}

/// <summary>
/// Reads old and new save strings alike.
/// </summary>
public static class BackwardsCompatibilityRemix
{
    /// <summary>
    /// The character a save string belongs to: the value of its "SAVE STATE NUMBER" entry.
    /// </summary>
    public static SlugcatStats.Name ParseSaveNumber(string saveString)
    {
        foreach (var entry in System.Text.RegularExpressions.Regex.Split(saveString, "<svA>"))
        {
            var parts = System.Text.RegularExpressions.Regex.Split(entry, "<svB>");
            if (parts.Length >= 2 && parts[0] == "SAVE STATE NUMBER")
                return new SlugcatStats.Name(parts[1]);
        }
        return null;
    }
}
