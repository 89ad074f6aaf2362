using UnityEngine;

public class SessionAssistant : MonoBehaviour
{
    public static SessionAssistant main;

    /// <summary>
    /// This play's score.
    /// </summary>
    public int score;

    void Awake()
    {
        main = this;
    }
}
