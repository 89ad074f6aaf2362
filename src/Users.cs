using System.Collections.Generic;

public class Users
{
    public FBUserInfo fbUser;
    public int CurrentLevel;
    /// <summary>
    /// The key is the level number. 0 is the current tournament turn and -1 the last one.
    /// </summary>
    public Dictionary<int, int> Scores = new Dictionary<int, int>();
}
