namespace TheCosmospectre;

/// <summary>
/// Names an ability setting inside an AbilityOption. None is the default, so a setting that sets
/// no key (such as the gravity slider sensitivity) never collides with a keyed one.
/// </summary>
public enum AbilityKey
{
    None,
    Cd,
    Cost,
    TimeLimit,
    Times
}
