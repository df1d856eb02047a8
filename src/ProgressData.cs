/*
 * A plain set of boolean message flags with no logic; each one starts false.
 */
namespace TheCosmospectre;

public class ProgressData
{
    public bool rockMessage;
    public bool spearMessage;
    public bool zeroGMessage;
    public bool fpMessage;
    public bool collectMessage;
    public bool allCollectMessage;
    public bool allCollectWithMaxKarmaMessage;
}
