using System;

/// <summary>
/// Upgrades bought for a single race weekend (consumable boosts and the auto configuration of parts).
/// Stored as an int in the play state, so the values must not change.
/// </summary>
[Flags]
public enum TuningUpgrade
{
    None = 0,
    AutoConfigure = 1,
    UnlimitedFuel = 2,
    UnlimitedDamage = 4,
    /// <summary>
    /// Each upgrade is a bit of its own, so the next one takes 16.
    /// </summary>
    UnlimitedTires = 8,
}
