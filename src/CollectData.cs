/*
 * Holds the per-save record of collected regions as a list of region entries, each searched by its
 * region code. The indexer returns the first entry with a matching code, and Add either replaces
 * that entry or appends a new one. As a result, each code appears at most once as long as entries
 * are added through Add.
 */
using System.Collections.Generic;
using System.Linq;
namespace TheCosmospectre;

public class CollectData
{
    public RegionData this[string key]
    {
        get
        {
            // Returns null when no entry matches. The setter does nothing when the key is absent,
            // so new regions must be added through Add.
            var i = data.Where(i => i.region == key);
            if (i.Any())
            {
                return i.First();
            }
            return null;
        }
        set
        {
            for (int j = 0; j < data.Count; j++)
            {
                if (data[j].region == key)
                {
                    data[j] = value;
                    break;
                }
            }
        }
    }
    public void Add(RegionData data)
    {
        if (ContainsKey(data.region))
            this[data.region] = data;
        else
            this.data.Add(data);
    }

    public bool ContainsKey(string region)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i].region == region)
            {
                return true;
            }
        }
        return false;
    }

    public int version = 1;
    public bool hasIntro = false;
    public bool warpTutorial = false;
    public bool stopTutorial = false;
    public bool backTutorial = false;
    public bool gravityTutorial = false;
    public List<RegionData> data = new();

    public class RegionData
    {
        public string region;
        public List<int> id;

        public RegionData()
        {
        }

        public RegionData(string region)
        {
            this.region = region;
            id = new();
        }
    }
}
