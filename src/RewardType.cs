/// <summary>
/// Kinds of reward a RewardBonus names. The console takes them by name, as in Seed:42.
/// </summary>
public enum RewardType
{
    Life,
    Seed,
    Costume
}
