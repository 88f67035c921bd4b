/*
 * Exercises the utility library through its public calls: a README example, command-line
 * processes, path helpers, string affixes, extension lists, a score board, Rect layout extensions
 * and FastBuffer. The static constructor prepares PATH once before any test, so the command-line
 * tests find the stub commands. StringAffix and ExtensionList are built from JSON through
 * JsonUtility, which fills their serialized fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarraRel.Utilities;
using GarraRel.Utilities.PathHandling;
using UnityEngine;
using Xunit;

/// <summary>
/// The library in 002_GarraRel, through its public calls.
/// </summary>
public class LibraryTests
{
    static LibraryTests()
    {
        // Walks up from the test binaries to the folder holding JalmeVia.sln, then puts its
        // stubs/cmd folder first on PATH, joined with ':' as on Unix-like systems. TrimEnd drops a
        // trailing slash so that GetDirectoryName returns the parent rather than the same folder.
        string lRoot = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(lRoot, "JalmeVia.sln")))
            lRoot = Path.GetDirectoryName(lRoot.TrimEnd('/'));
        Environment.SetEnvironmentVariable("PATH", Path.Combine(lRoot, "stubs", "cmd") + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// The README's example, as written there.
    /// </summary>
    [Fact]
    public void ReadmeExampleRunsAsWritten()
    {
        var board = new ScoreBoard<string>();
        board.AddScore("blue", 2);
        board.AddScore("orange", 3);
        board.AddScore("blue", 2);
        KeyValuePair<string, float> leader = board.GetLeaderBoard()[0];           // blue, 4

        var backup = JsonUtility.FromJson<StringAffix>("{\"_Prefix\":\"old_\",\"_Suffix\":\".bak\"}");
        string name = backup.Affix("save");                                       // "old_save.bak"
        string core = backup.Remove(name);                                        // "save"

        bool isFolder = PathUtils.IsDirectory("saves/2026");                      // true: no extension

        ProcessResult result = ProcessUtility.RunCommandLineBlockingProcess("echo hello");
        // result.Output is "hello\r\n" and result.ExitCode 0

        Assert.Equal(("blue", 4f), (leader.Key, leader.Value));
        Assert.Equal(("old_save.bak", "save"), (name, core));
        Assert.True(isFolder);
        Assert.Equal(("hello\r\n", 0, false), (result.Output, result.ExitCode, result.HasError));
    }

    [Fact]
    public void ACommandLineReportsItsErrorsAndExitCode()
    {
        // Output sent to standard error lands in Error with a CRLF line ending, and the nonzero
        // exit code sets HasError.
        ProcessResult lResult = ProcessUtility.RunCommandLineBlockingProcess("echo oops 1>&2; exit 3");

        Assert.Equal("oops\r\n", lResult.Error);
        Assert.Equal(3, lResult.ExitCode);
        Assert.True(lResult.HasError);

        // The process writes 100000 zero digits to standard error, then two lines to standard
        // output with a pause between them. It runs on a task with a 30-second wait, so the test
        // fails instead of hanging if reading the two streams blocks. The error length of 100002
        // is the 100000 digits plus a CRLF.
        var lRun = System.Threading.Tasks.Task.Run(() => ProcessUtility.RunCommandLineBlockingProcess("printf %0100000d 0 1>&2; echo a; sleep 0.3; echo b"));
        Assert.True(lRun.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(("a\r\nb\r\n", 100002), (lRun.Result.Output, lRun.Result.Error.Length));
    }

    [Fact]
    public void AProcessThatCannotStartIsAnError()
    {
        // A missing executable yields a result with HasError set, with no exception leaving the
        // call.
        Assert.True(ProcessUtility.RunBlockingProcess("no-such-tool-here", "").HasError);
    }

    [Fact]
    public void PathChecks()
    {
        string lFolder = Directory.CreateTempSubdirectory().FullName;
        string lFirst = Path.Combine(lFolder, "a.bin");
        string lSecond = Path.Combine(lFolder, "b.bin");
        File.WriteAllBytes(lFirst, new byte[] { 1, 2, 3 });
        File.WriteAllBytes(lSecond, new byte[] { 1, 2, 4 });

        // "v1.2" counts as having an extension, so unlike "saves/2026" this path is not taken for
        // a directory.
        Assert.False(PathUtils.IsDirectory(new ExternalPath("saves/v1.2")));
        Assert.True(Path.Combine(lFolder, "x", "y").IsSubDirectoryOf(lFolder));
        // IsSubDirectoryOf is strict: a folder is not its own subdirectory, while a path below it
        // counts even though x/y does not exist.
        Assert.False(lFolder.IsSubDirectoryOf(lFolder));
        // The two files differ only in their last byte, and a file compared with itself matches.
        Assert.False(PathUtils.CompareFiles(new FileInfo(lFirst), new FileInfo(lSecond)));
        Assert.True(PathUtils.CompareFiles(new FileInfo(lFirst), new FileInfo(lFirst)));
        Assert.True(PathUtils.ContainsInvalidFileNameCharacters("a/b"));
        Assert.False(PathUtils.ContainsInvalidFileNameCharacters("save.bak"));
        // Combine builds the path inside the folder: a.bin exists there, but not under a subfolder
        // x.
        Assert.True(ExternalPath.Combine(new ExternalPath(lFolder), "a.bin").Exists);
        Assert.False(ExternalPath.Combine(new ExternalPath(lFolder), "x", "a.bin").Exists);
    }

    [Fact]
    public void AffixesAreStrippedOnlyWherePresent()
    {
        var lAffix = JsonUtility.FromJson<StringAffix>("{\"_Prefix\":\"pre_\",\"_Suffix\":\".bak\"}");

        // Each affix is removed only when present: a suffix alone, a prefix alone, or nothing at
        // all.
        Assert.Equal("x", lAffix.Remove("x.bak"));
        Assert.Equal("x", lAffix.Remove("pre_x"));
        Assert.Equal("x", lAffix.Remove("x"));
    }

    [Fact]
    public void ExtensionsMatchWithOrWithoutTheDot()
    {
        var lList = JsonUtility.FromJson<ExtensionList>("{\"_Extensions\":[\".png\",\".zip\"]}");

        // Matching ignores case and the leading dot, so "PNG" matches ".png".
        Assert.True(lList.Contains("PNG"));
        Assert.True(lList.Contains(".zip"));
        Assert.False(lList.Contains("txt"));
    }

    [Fact]
    public void ScoresAreSetOrAddedAndRankedHighestFirst()
    {
        var lScores = new Dictionary<string, float> { { "a", 1 } };
        // The board works on the dictionary it is given, so setting a to 7 shows up in lScores.
        // SetScore replaces a value, while AddScore on a new key starts from its delta, as the
        // README's blue reaching 4 after two adds of 2 shows; the ranking is a 7, b 5, c -1.
        var lBoard = new ScoreBoard<string>(lScores);
        lBoard.SetScore("b", 5);
        lBoard.SetScore("a", 7);
        lBoard.AddScore("c", -1);

        Assert.Equal(new[] { "a", "b", "c" }, lBoard.GetLeaderBoard().ConvertAll(p => p.Key));
        Assert.Equal(7, lScores["a"]);
    }

    [Fact]
    public void RectanglesAreLaidOutInsideTheirContainer()
    {
        var lContainer = new Rect(0, 0, 200, 100);
        var lBorder = new RectOffset(5, 5, 5, 5);

        // The container is 200 by 100 with a border of 5. The top row sits at 5,5 and is 200 - 5 -
        // 5 = 190 wide, the next row down starts at 5 + 20 + 4 = 29, and the bottom row starts at
        // 100 - 5 - 20 = 75.
        Rect lTop = lContainer.FirstUp(lBorder, 20);
        Rect lBelow = lTop.NextDown(20, 4);
        Rect lBottom = lContainer.FirstDown(20, lBorder);
        Rect lAbove = lBottom.NextUp(10, 4);
        // CompleteToTop runs from the inset 5 down to 4 above lAbove's top at 57, a height of 48.
        // CompleteToBottom starts 4 below lBelow's bottom at 49, that is at 53, and runs to 100 -
        // 5, a height of 42.
        Rect lToTop = lAbove.CompleteToTop(lContainer, 4, 5);
        Rect lToBottom = lBelow.CompleteToBottom(lContainer, 4, 5);
        Rect lLeft = lContainer.FirstLeft(30, lBorder);
        Rect lRight = lContainer.FirstRight(30, lBorder);

        Assert.Equal(new Rect(5, 5, 190, 20), lTop);
        Assert.Equal(new Rect(5, 29, 190, 20), lBelow);
        Assert.Equal(new Rect(5, 75, 190, 20), lBottom);
        Assert.Equal(new Rect(5, 57, 190, 10), lAbove);
        Assert.Equal(new Rect(5, 5, 190, 48), lToTop);
        Assert.Equal(new Rect(5, 53, 190, 42), lToBottom);
        // CompleteToRight starts at 43 and stops 35 short of the right edge, a width of 200 - 43 -
        // 35 = 122. CompleteToLeft starts at 5 and stops 8 before lRight's left edge at 200 - 5 -
        // 30 = 165, a width of 152.
        Assert.Equal(new Rect(43, 5, 122, 90), lLeft.CompleteToRight(lContainer, 8, 35));
        Assert.Equal(new Rect(5, 5, 152, 90), lRight.CompleteToLeft(lContainer, 8, 5));
        Assert.Equal(new Rect(43, 5, 10, 90), lLeft.NextRight(10, 4));
        Assert.Equal(new Rect(147, 5, 10, 90), lRight.NextLeft(10, 4));
    }

    [Fact]
    public void FastBufferSharesItsMemoryWithTheJavaSide()
    {
        // The byte written through DirectAddress at offset 3 of the 16-byte buffer is read back
        // from the same address.
        var lBuffer = new FastBuffer(16, FastBuffer.EByteOrder.BIG_ENDIAN);
        System.Runtime.InteropServices.Marshal.WriteByte(lBuffer.DirectAddress, 3, 42);

        // The second buffer adopts a Java-side FastBuffer of 8 bytes in little-endian order and
        // reports that capacity and order.
        var lAdopted = new FastBuffer(new AndroidJavaObject("com.garrarel.fastbuffer.FastBuffer", 8, new AndroidJavaClass("java.nio.ByteOrder").GetStatic<AndroidJavaObject>("LITTLE_ENDIAN")));

        Assert.Equal(16, lBuffer.Capacity);
        Assert.Equal(FastBuffer.EByteOrder.BIG_ENDIAN, lBuffer.ByteOrder);
        Assert.Equal(42, System.Runtime.InteropServices.Marshal.ReadByte(lBuffer.DirectAddress, 3));
        Assert.Equal((8, FastBuffer.EByteOrder.LITTLE_ENDIAN), (lAdopted.Capacity, lAdopted.ByteOrder));
        Assert.NotEqual(IntPtr.Zero, lAdopted.DirectAddress);
        // Dispose is called twice, and the second call must not throw.
        lBuffer.Dispose();
        lBuffer.Dispose();
    }
}
