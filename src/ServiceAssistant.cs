using UnityEngine;

public class ServiceAssistant : MonoBehaviour
{
    public enum EventPopup
    {
        NONE
    }

    public static ServiceAssistant main;

    void Awake()
    {
        main = this;
    }

    /// <summary>
    /// Shows the level map with the given popup over it; NONE shows none.
    /// </summary>
    public void LevelMapPopup(EventPopup popup)
    {
        UIAssistant.main.ShowPage("LevelMap");
    }
}
