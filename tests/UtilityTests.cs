/*
 * Exercises the shared utilities: the object pool, list, enum, string, dictionary and stream
 * extensions, FloatRange, FixedSizedQueue and the text formatting helpers. The constructor and
 * Dispose both call Engine.Reset, so each test starts and ends with no live objects. Token records
 * every pool hook it receives, which makes the pool's call order visible. The assertions fix
 * concrete inputs and outputs, with worked numbers such as 3725 seconds split into 1, 2 and 5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GarraRel.Utility.Common;
using GarraRel.Utility.Common.Collections;
using GarraRel.Utility.Extensions;
using JalmeVia.Texts;
using TMPro;
using UnityEngine;
using Utility.Common.Pool;
using Xunit;

/// <summary>
/// The utilities 001_JalmeVia offers to its callers.
/// </summary>
public class UtilityTests : IDisposable
{
    class Token : Poolable
    {
        public readonly List<string> Hooks = new List<string>();
        public override void OnEnterPool() { Hooks.Add("enter"); }
        /// <summary>
        /// Records whether the object was still active when it left the pool.
        /// </summary>
        public override void OnExitPool() { Hooks.Add("exit " + gameObject.activeSelf); }
        public override void OnReleasePool() { Hooks.Add("release"); }
    }

    /// <summary>
    /// Power-of-two values let flags combine, for example Red | Blue is 5.
    /// </summary>
    [Flags]
    enum EColor { None = 0, Red = 1, Green = 2, Blue = 4 }

    public UtilityTests()
    {
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    [Fact]
    public void APoolHandsOutIdleObjectsAndTakesThemBack()
    {
        var lPool = new Pool<Token>("tokens", 2);
        var lFirst = (Token)lPool.GetFromPool();
        lPool.GetFromPool();
        // Three gets from a pool built with 2. The asserts expect the pool to end empty, the extra
        // object to be active and the objects to have no parent.
        var lThird = (Token)lPool.GetFromPool();

        Assert.Equal(0, lPool.Size);
        Assert.True(lThird.gameObject.activeSelf);
        Assert.Null(lFirst.transform.parent);
        Assert.Same(lPool, lFirst.Pool);

        // Returning an object deactivates it and parents it under "Pool[tokens]".
        lPool.SetInPool(lFirst);
        Assert.Equal(1, lPool.Size);
        Assert.False(lFirst.gameObject.activeSelf);
        Assert.Equal("Pool[tokens]", lFirst.transform.parent.name);

        lPool.Release();
        // The step lets the destruction take effect. Unity's overloaded == then makes the
        // destroyed Token compare equal to null.
        Engine.Step(0.02f);
        // Enter on creation, exit while still inactive, enter on return, then release.
        Assert.Equal(new[] { "enter", "exit False", "enter", "release" }, lFirst.Hooks);
        Assert.True(lFirst == null);
        Assert.Equal(0, lPool.Size);
    }

    [Fact]
    public void ListExtensions()
    {
        var lArray = new[] { 1, 2, 3 };
        // The array keeps its three slots while the one-item list grows to three, each filled with
        // the given value.
        lArray.Initialize(5, 9);
        var lList = new List<int> { 1 };
        lList.Initialize(3, 7);
        IList<string> lWords = new List<string> { "a", null, "bb", "c" };

        Assert.Equal(new[] { 9, 9, 9 }, lArray);
        Assert.Equal(new[] { 7, 7, 7 }, lList);
        Assert.Equal(new[] { "a", "bb", "c" }, lWords.NonNulls());
        Assert.Equal(new[] { "bb" }, lWords.NonNulls().Where(w => w.Length > 1));
        Assert.Equal(new[] { 1, 2, 1 }, lWords.NonNulls().Select(w => w.Length));
        // With length 3: WrapIndex(-1) is 2, plus 2 gives 4. WrapIndex(5) is 5 mod 3, which is 2.
        // A null list gives -1.
        Assert.Equal((4, 2, -1), (lArray.WrapIndex(-1) + 2, lArray.WrapIndex(5), ((IList<int>)null).WrapIndex(0)));
        // Removes and returns the first match, so the count drops from 4 to 3.
        Assert.Equal("bb", lWords.PopIfExists(w => w != null && w.StartsWith("b")));
        Assert.Equal(3, lWords.Count);
        // An index past the end returns the given default.
        Assert.Equal("z", lWords.ElementAt(9, "z"));
        Assert.Equal("1.0, 2.5", new List<float> { 1f, 2.5f }.ToLiteralString("{0:F1}"));
        Assert.Equal(new[] { EColor.Red, EColor.Green }, new object[] { EColor.Red, EColor.Green }.Cast<EColor>());
    }

    [Fact]
    public void EnumExtensions()
    {
        EColor lColor = EColor.Red | EColor.Blue;

        Assert.True(EColor.Red.AnyOf(EColor.Green, EColor.Red));
        Assert.False(EColor.Red.AnyOf(1));
        Assert.True(EColor.Red.AllOf(EColor.Red, EColor.Red));
        Assert.True(EColor.Red.NoneOf(EColor.Blue));
        // Called through the class name to pick this extension over Enum.HasFlag. Red | Blue holds
        // Blue but not all of Blue | Green.
        Assert.True(GarraRel.Utility.Extensions.EnumExtensions.HasFlag(lColor, EColor.Blue));
        Assert.False(GarraRel.Utility.Extensions.EnumExtensions.HasFlag(lColor, EColor.Blue | EColor.Green));
        Assert.True(lColor.AnyOfFlag(EColor.Green, EColor.Red));
        Assert.Equal(EColor.Green, EnumUtility.Parse<EColor>("Green"));
        // Parsing is case-sensitive, and an unmatched name yields None.
        Assert.Equal(EColor.None, EnumUtility.Parse<EColor>("green"));
        // None counts among the four values.
        Assert.Equal(4, EnumUtility.GetValues<EColor>().Length);
    }

    [Fact]
    public void StringDictionaryAndStreamExtensions()
    {
        // From position 1000 in 5000 bytes, GetBytes returns the remaining 4000.
        var lStream = new MemoryStream(new byte[5000]);
        lStream.Position = 1000;
        var lScores = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };

        Assert.True("ab".ContainsAnyOf(new[] { "x", "ab" }));
        Assert.False("ab".ContainsAnyOf(new[] { "a" }));
        Assert.Equal("none", "".OrDefault("none"));
        // A limit of 3 truncates, -1 leaves the string whole, and null gives an empty string.
        Assert.Equal(("hel", "hello", ""), ("hello".MaxLength(3), "hello".MaxLength(-1), ((string)null).MaxLength(2)));
        Assert.Equal("{a: 1, b: 2}", lScores.ToValueString());
        Assert.Equal("{}", new Dictionary<int, int>().ToValueString());
        Assert.Equal((2, 7), (lScores.GetValueOrDefault("b", 7), lScores.GetValueOrDefault("c", 7)));
        Assert.Equal(4000, lStream.GetBytes().Length);
        Assert.True(typeof(float).IsNumeric());
        Assert.False(typeof(string).IsNumeric());
    }

    [Fact]
    public void RangesScaleAndQueuesKeepTheNewest()
    {
        // Each end is scaled in place: 1 and 3 times -2 give Min -2 and Max -6, not reordered.
        FloatRange lRange = new FloatRange(1, 3) * -2;
        var lCopy = new FloatRange();
        lCopy.CopyFrom(lRange);
        // Holding at most 3, the fourth enqueue pushes out "a".
        var lQueue = new FixedSizedQueue<string>(3);
        foreach (string lItem in new[] { "a", "b", "c", "d" })
            lQueue.Enqueue(lItem);
        // Reads the private mQ queue through reflection.
        var lItems = (Queue<string>)typeof(FixedSizedQueue<string>).GetField("mQ", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lQueue);

        Assert.Equal((-2f, -6f), (lCopy.Min, lCopy.Max));
        Assert.Equal(new[] { "b", "c", "d" }, lItems);
    }

    [Fact]
    public void TimesAndNumbersAreFormattedForDisplay()
    {
        // 3725 seconds = 3600 + 120 + 5, that is 1 h, 2 min, 5 s.
        TextDisplayHelper.DecomposeSecondsToTimeParts(3725, out int lHours, out int lMinutes, out int lSeconds);
        var lLabel = new GameObject("label").AddComponent<TextMeshProUGUI>();
        // Groups of three digits separated by spaces, wrapped in the given prefix and suffix.
        LocUtils.FormatDigitSeparation(lLabel, 1234567, "+", " pts");

        // 125.9 seconds shows as 2:05, with the fraction dropped.
        Assert.Equal("2:05", TextDisplayHelper.FormatShortTime(125.9f));
        Assert.Equal((1, 2, 5), (lHours, lMinutes, lSeconds));
        Assert.Equal("+1 234 567 pts", lLabel.text);
        Assert.Equal("12 345", LocUtils.FormatDigitSeparation(12345L));
        // Inputs are milliseconds. The largest two units are shown and zero units are left out, so
        // 3725000 gives "1h 2m" and 400 gives "0s".
        Assert.Equal(("1h 2m", "2h", "2m 5s", "0s"), (LocUtils.GetRemainingTime(3725000), LocUtils.GetRemainingTime(7200000), LocUtils.GetRemainingTime(125000), LocUtils.GetRemainingTime(400)));
    }

    [Fact]
    public void LocalizedTextFallsBackToTheKeyOrAPlaceholder()
    {
        var lLabel = new GameObject("label").AddComponent<TextMeshProUGUI>();

        // A known key shows its text, an unknown key shows itself, and a null key shows the
        // placeholder.
        LocUtils.SetTextFromLoc(lLabel, "UI/POPUP/RoomFull/Title");
        Assert.Equal("Game full", lLabel.text);
        LocUtils.SetTextFromLoc(lLabel, "UI/Unknown");
        Assert.Equal("UI/Unknown", lLabel.text);
        LocUtils.SetTextFromLoc(lLabel, null, "-");
        Assert.Equal("-", lLabel.text);
    }
}
