using UnityEngine;

public class StoreAssistant : MonoBehaviour
{
    public static StoreAssistant main;

    void Awake()
    {
        main = this;
    }

    /// <summary>
    /// Pays for a costume with the profile's seeds.
    /// </summary>
    public void PurchaseCustume(int seeds, string goodId, bool flag1, bool flag2)
    {
        var profile = ProfileAssistant.main.local_profile;
        profile.seeds -= seeds;
        Debug.Log("StoreAssistant: " + goodId + " for " + seeds + " seeds, " + profile.seeds + " left");
    }
}
