using System;
using System.Collections.Generic;

/// <summary>
/// The local player's progress.
/// </summary>
public class UserProfile
{
    public string name;
    public string email;
    public int current_level = 1;
    public int CurrentStage = 1;

    /// <summary>
    /// Best score by level; 0 and -1 are the current and the previous tournament turn.
    /// </summary>
    public Dictionary<int, int> score = new Dictionary<int, int>();

    /// <summary>
    /// By friend id, the DateTime.ToBinary() of the time a life may be sent to, or asked of, that
    /// friend again.
    /// </summary>
    public Dictionary<string, long> next_send_time = new Dictionary<string, long>();
    public Dictionary<string, long> next_ask_time = new Dictionary<string, long>();

    public int seeds = 100;

    /// <summary>
    /// Keeps the best score unless forced.
    /// </summary>
    public void SetScore(int level, int newScore, bool force)
    {
        if(force || !score.ContainsKey(level) || score[level] < newScore)
            score[level] = newScore;
    }

    public bool CanSendLife(string id)
    {
        return IsCooldownOver(next_send_time, id);
    }

    public bool CanAskLife(string id)
    {
        return IsCooldownOver(next_ask_time, id);
    }

    static bool IsCooldownOver(Dictionary<string, long> times, string id)
    {
        return !times.ContainsKey(id) || DateTime.FromBinary(times[id]) <= DateTime.UtcNow;
    }
}
