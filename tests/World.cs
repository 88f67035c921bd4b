using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using JalmeVia.GameManagement.Statistics;
using UnityEngine;

/// <summary>
/// A fresh world for a test: no object, no loaded manager, and the Player's scenes on a new data
/// folder when asked.
/// </summary>
public static class World
{
    public static void Clear()
    {
        Engine.Reset();
        foreach (FieldInfo lField in typeof(Managers).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        {
            if (lField.FieldType == typeof(bool) || lField.FieldType == typeof(Managers))
                lField.SetValue(null, lField.FieldType == typeof(bool) ? (object)false : null);
            else
                lField.FieldType.GetMethod("Clear")?.Invoke(lField.GetValue(null), null);
        }
        // The statistics register once per run of the game.
        ((System.Collections.IList)typeof(PlayerStat).GetField("mRegisteredStats", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        typeof(TrainingScoreStatListener).GetField("mIsInitialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        foreach (FieldInfo lCheat in typeof(JalmeVia.Debugging.Cheats).GetFields())
            lCheat.SetValue(null, false);
    }

    /// <summary>
    /// Boots the Player on a new data folder (or the one given) and runs the title until the game
    /// has loaded its managers and its save.
    /// </summary>
    public static string Boot(string aDataPath = null)
    {
        Clear();
        aDataPath = aDataPath ?? Directory.CreateTempSubdirectory().FullName;
        Player.PlayerHost.Boot(aDataPath);
        Player.PlayerHost.Run(3f);
        return aDataPath;
    }

    /// <summary>
    /// A data folder whose save says the setup is done, ready to boot on.
    /// </summary>
    public static string SetupDone()
    {
        string lData = Boot();
        GarraRel.Save.SaveManager.Instance.GetUserSave().SetupCompleted = true;
        GarraRel.Save.SaveManager.Instance.Save();
        return lData;
    }

    /// <summary>
    /// The setup done and the first car connected, at the main menu; returns the data folder.
    /// </summary>
    public static string ConnectAtMainMenu()
    {
        string lData = SetupDone();
        Boot(lData);
        Player.PlayerHost.Run(2f);
        Player.Commands.Execute("press Car1");
        Player.PlayerHost.Run(5f);
        return lData;
    }

    /// <summary>
    /// The screens' lines, trimmed.
    /// </summary>
    public static string[] Shown()
    {
        return Player.Commands.Screens().Replace("\r", "").Split('\n').Select(l => l.Trim()).ToArray();
    }
}
