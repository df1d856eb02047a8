namespace TheCosmospectre.Hooks;

/// <summary>
/// Room object of the outro; while one is in a room's update list the room reports a height of
/// MaxHeight tiles plus a margin (ObjectHooks). It sits beside ObjectHooks, because the namespace
/// TheCosmospectre.Effects.OutroEffect takes its name in TheCosmospectre.Effects.
/// </summary>
internal class OutroEffect : UpdatableAndDeletable
{
    /// <summary>
    /// Height in tiles that the outro scrolls through.
    /// </summary>
    public const int MaxHeight = 500;
}
