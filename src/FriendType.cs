/// <summary>
/// How a listed user relates to the player. ServerAssistant fetches server rows only for GAMEFRIEND
/// users.
/// </summary>
public enum FriendType
{
    ME,
    GAMEFRIEND,
    NPC
}
