using UnityEngine;

namespace Selveza.Utils
{
    /// <summary>
    /// The game's stored settings, kept in PlayerPrefs.
    /// </summary>
    public static class SelvezaPrefs
    {
        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }
    }
}
