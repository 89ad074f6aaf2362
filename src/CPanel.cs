using UnityEngine;

public class CPanel : MonoBehaviour
{
    /// <summary>
    /// The panel animations running. Nothing animates here, so it stays 0.
    /// </summary>
    public static int uiAnimation = 0;
}
