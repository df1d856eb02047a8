/*
 * Saved warp points: a fixed array of three slots, each null until filled, that hold a name with x
 * and y coordinates.
 */
namespace TheCosmospectre;

public class SaveData
{
    public WarpData[] warpData = new WarpData[3];

    public class WarpData
    {
        public string name;
        public int x, y;

        public WarpData()
        {
        }

        public WarpData(string name, int x, int y)
        {
            this.name = name;
            this.x = x;
            this.y = y;
        }
    }
}
