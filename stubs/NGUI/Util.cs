// Stand-in for NGUI (the UI package): Localization, RealTime, NGUIMath.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>Texts from Resources/Localization.txt (CSV: a "KEY,Chinese" header, then key,text lines).</summary>
public static class Localization
{
    static Dictionary<string, string> mTexts;

    public static string Get(string key)
    {
        if (mTexts == null)
            Load();
        string text;
        return key != null && mTexts.TryGetValue(key, out text) ? text : key;
    }

    static void Load()
    {
        mTexts = new Dictionary<string, string>();
        string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.txt");
        if (!File.Exists(path))
            return;
        string[] lines = File.ReadAllLines(path);
        for (int i = 1; i < lines.Length; i++)
        {
            int comma = lines[i].IndexOf(',');
            if (comma <= 0)
                continue;
            string text = lines[i].Substring(comma + 1);
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                text = text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            mTexts[lines[i].Substring(0, comma).Trim()] = text.Replace("\\n", "\n");
        }
    }
}

/// <summary>NGUI's unscaled clock, from the engine's frames.</summary>
public static class RealTime
{
    public static float time { get { return Time.realtimeSinceStartup; } }
    public static float deltaTime { get { return Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : 0f; } }
}

public static class NGUIMath
{
    /// <summary>Moves from towards to as a spring of the given strength would in deltaTime seconds (at most 1).</summary>
    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        float keep = Mathf.Pow(Mathf.Clamp01(1f - strength * 0.001f), Mathf.Min(deltaTime, 1f) * 1000f);
        return to + (from - to) * keep;
    }
}
