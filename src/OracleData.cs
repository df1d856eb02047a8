/*
 * Flags kept in the world save data that mark which all-collected oracle talks have already been
 * shown.
 */
namespace TheCosmospectre;

public class OracleData
{
    public bool moonAllCollect;
    public bool fpAllCollect;
    public bool moonAllCollectWithMaxKarma;
    public bool fpAllCollectWithMaxKarma;
}
