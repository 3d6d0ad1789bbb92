// Stand-in for the secure preferences plug-in (ZPlayerPrefs): same calls as PlayerPrefs, no encryption.
// Its values live in PlayerPrefs under the key prefix "zpp:", so they persist with the plain
// preferences yet stay apart from the plain keys of the same name.
using UnityEngine;

public static class ZPlayerPrefs
{
    public const string KeyPrefix = "zpp:";

    static string K(string key) => KeyPrefix + key;

    public static int GetInt(string key) => PlayerPrefs.GetInt(K(key));
    public static int GetInt(string key, int defaultValue) => PlayerPrefs.GetInt(K(key), defaultValue);
    public static void SetInt(string key, int value) => PlayerPrefs.SetInt(K(key), value);

    public static string GetString(string key) => PlayerPrefs.GetString(K(key));
    public static string GetString(string key, string defaultValue) => PlayerPrefs.GetString(K(key), defaultValue);
    public static void SetString(string key, string value) => PlayerPrefs.SetString(K(key), value);

    public static bool HasKey(string key) => PlayerPrefs.HasKey(K(key));
    public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(K(key));
}
