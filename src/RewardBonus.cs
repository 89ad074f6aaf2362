public class RewardBonus
{
    /// <summary>
    /// Its name is also the name of the story's image.
    /// </summary>
    public RewardType type;
    public string itemid;
}
