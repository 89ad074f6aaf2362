using System.Collections.Generic;

public class Level
{
    /// <summary>
    /// The levels of the loaded episode, by level number.
    /// </summary>
    public static Dictionary<int, LevelProfile> all = new Dictionary<int, LevelProfile>();
}
