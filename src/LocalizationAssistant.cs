/*
 * Loads Resources/Strings once in Awake into a map from key to text and serves texts by key. An
 * unknown key throws, and a value that isn't a string fails the cast.
 */
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

public class LocalizationAssistant : MonoBehaviour
{
    public static LocalizationAssistant main;

    Dictionary<string, object> texts;

    void Awake()
    {
        main = this;
        texts = (Dictionary<string, object>)Json.Deserialize(Resources.Load<TextAsset>("Strings").text);
    }

    /// <summary>
    /// The text of the key in Resources/Strings.
    /// </summary>
    public string this[string key]
    {
        get { return (string)texts[key]; }
    }
}
