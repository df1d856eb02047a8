namespace TheCosmospectre.Hooks
{
    internal static partial class TimeStopHooks
    {
        /// <summary>
        /// Marks a room object that keeps its own timing during time stop through PausedUpdate;
        /// SpriteLeaser_Update leaves its drawing interpolated instead of freezing it at the last
        /// tick.
        /// </summary>
        public interface IPausedUpdate
        {
        }
    }
}
