/*
 * Holds the local UserProfile, created with its defaults in Awake.
 */
using UnityEngine;

public class ProfileAssistant : MonoBehaviour
{
    public static ProfileAssistant main;

    public UserProfile local_profile;

    void Awake()
    {
        main = this;
        local_profile = new UserProfile();
    }
}
