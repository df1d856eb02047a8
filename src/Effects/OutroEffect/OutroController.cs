namespace TheCosmospectre.Effects.OutroEffect;

/// <summary>
/// Drives the player during the outro; PlayerModule reads from it whether to switch custom gravity
/// and which way to move it.
/// </summary>
internal class OutroController : Player.PlayerController
{
    /// <summary>
    /// toggle switches custom gravity on or off this tick; direction (-1, 0 or 1) moves it like
    /// the horizontal input does while the gravity key is held. The outro asks for neither.
    /// </summary>
    public (bool toggle, int direction) GetGravity() => (false, 0);
}
