/// <summary>
/// Achievement kinds that AchievementsAssistant.RegisterEvent counts, each as a separate total.
/// </summary>
public enum AchievementType
{
    facebook_sendlife,
    facebook_share
}
