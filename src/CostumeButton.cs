using UnityEngine;

public class CostumeButton : MonoBehaviour
{
    /// <summary>
    /// The costume chosen in the shop.
    /// </summary>
    public static CostumeInfo costumeInfo = new CostumeInfo();
}
