public class LevelProfile
{
    /// <summary>
    /// The level being played.
    /// </summary>
    public static LevelProfile main;

    public int level;
    public int firstStarScore;
    public int secondStarScore;
    public int thirdStarScore;
}
