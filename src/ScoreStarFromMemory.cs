public static class ScoreStarFromMemory
{
    /// <summary>
    /// 0 to 3: the profile's best score on the level against the level's star scores.
    /// </summary>
    public static int HowManyStars(int level, bool flag)
    {
        if(!ProfileAssistant.main.local_profile.score.ContainsKey(level))
            return 0;

        var best = ProfileAssistant.main.local_profile.score[level];
        var profile = Level.all[level];
        if(best >= profile.thirdStarScore)
            return 3;
        if(best >= profile.secondStarScore)
            return 2;
        if(best >= profile.firstStarScore)
            return 1;
        return 0;
    }
}
