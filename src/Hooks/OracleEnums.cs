/*
 * Declares named oracle sub-behavior IDs, oracle actions and conversation IDs as static fields, so
 * other code can compare against them.
 */
using static TheCosmospectre.Hooks.OracleEnums;

namespace TheCosmospectre.Hooks
{
    /// <summary>
    /// Each value is built with true as its second argument, which registers the name in the game's
    /// extensible-enum type. This runs in the static initializer, on the first access to the class.
    /// </summary>
    static class OracleEnums
    {
        /// <summary>
        /// The name comes from nameof, so renaming a field also changes the name it registers
        /// under.
        /// </summary>
        public static SSOracleBehavior.SubBehavior.SubBehavID CosmosFirstTalk = new(nameof(CosmosFirstTalk), true);
        public static SSOracleBehavior.SubBehavior.SubBehavID CosmosNormalTalk = new(nameof(CosmosNormalTalk), true);

        public static SSOracleBehavior.Action MeetCosmos_Init = new(nameof(MeetCosmos_Init), true);
        public static SSOracleBehavior.Action MeetCosmos_AfterGive = new(nameof(MeetCosmos_AfterGive), true);
        public static SSOracleBehavior.Action MeetCosmos_Normal = new(nameof(MeetCosmos_Normal), true);
        public static SSOracleBehavior.Action MeetCosmos_NormalAfterTalk = new(nameof(MeetCosmos_NormalAfterTalk), true);

        public static Conversation.ID CosmosFirstConv = new(nameof(CosmosFirstConv), true);
        public static Conversation.ID CosmosAfterGive = new(nameof(CosmosAfterGive), true);
        public static Conversation.ID CosmosNormalConv = new(nameof(CosmosNormalConv), true);
        public static Conversation.ID CosmosAllCollect = new(nameof(CosmosAllCollect), true);
        public static Conversation.ID CosmosAllCollectMax = new(nameof(CosmosAllCollectMax), true);
        public static Conversation.ID CosmosAllCollectNormal = new(nameof(CosmosAllCollectNormal), true);
        public static Conversation.ID SLCosmosTalk = new(nameof(SLCosmosTalk), true);
        public static Conversation.ID SLCosmosNormalTalk = new(nameof(SLCosmosNormalTalk), true);
        public static Conversation.ID SLCosmosAllCollect = new(nameof(SLCosmosAllCollect), true);
        public static Conversation.ID SLCosmosAllCollectMax = new(nameof(SLCosmosAllCollectMax), true);
        public static Conversation.ID CosmosPlaceHolder = new(nameof(CosmosPlaceHolder), true);
    }
}
