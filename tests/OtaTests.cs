/*
 * Checks firmware updates end to end. Each test writes release manifests and payloads into its own
 * temporary folder, which ReleaseService reads, then connects the first simulated car and answers
 * the update popups. DeviceManager and the car's FirmwareVersion show whether an update was
 * applied. The constructor and Dispose set and reset the shared release folder and the
 * test-release cheat, then clear the world, so each test sees only its own releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarraRel.Bluetooth.Device;
using MCPP;
using Outside.Java;
using Player;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using Xunit;

/// <summary>
/// Firmware updates found in a local release folder, through DeviceManager and the simulated car.
/// </summary>
public class OtaTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets an empty temporary folder.
    /// </summary>
    readonly string mReleases = Directory.CreateTempSubdirectory().FullName;

    public OtaTests()
    {
        ReleaseService.ReleaseFolder = mReleases;
    }

    public void Dispose()
    {
        ReleaseService.ReleaseFolder = null;
        JalmeVia.Debugging.Cheats.EnableTestReleaseEnvironment = false;
        World.Clear();
    }

    /// <summary>
    /// Writes a payload file and a key=value manifest, both named version-channel, with a fixed
    /// signing key and a base64 signature; the manifest's payload entry names the payload file, so
    /// deleting or editing either file builds the broken-release cases.
    /// </summary>
    void Release(string aChannel, string aVersion, string aPayload)
    {
        File.WriteAllText(Path.Combine(mReleases, aVersion + "-" + aChannel + ".bin"), aPayload);
        File.WriteAllLines(Path.Combine(mReleases, aVersion + "-" + aChannel + ".release"), new[]
        {
            "channel=" + aChannel, "version=" + aVersion, "signingKey=key", "signature=" + Convert.ToBase64String(new byte[] { 1, 2 }),
            "released=true", "payload=" + aVersion + "-" + aChannel + ".bin",
        });
    }

    /// <summary>
    /// Boots, sets the first car's battery, scans for 2 seconds, picks Car1 and waits 1 second,
    /// then returns the screens where any update popup first appears; the default 80 is enough to
    /// update, while 20 is not.
    /// </summary>
    static string ConnectCar1(int aBattery = 80)
    {
        World.Boot();
        BluetoothBridge.Cars[0].Battery = aBattery;
        JalmeVia.GameManagement.GameManager.Instance.ScanForCarToConnect();
        PlayerHost.Run(2f);
        Commands.Execute("press Car1");
        PlayerHost.Run(1f);
        return Commands.Screens();
    }

    [Fact]
    public void AnAcceptedUpdateShowsItsProgressThenTheCarRunsTheNewVersion()
    {
        Release("fwp45-production", "1.1.0", "FIRMWARE 1.1.0\n");

        Assert.Contains("TxtTitle: Update available", ConnectCar1());
        Commands.Execute("press BtnChoice1");
        var lProgress = new List<string>();
        // Forty steps of 0.1 seconds collect every TxtLoading line seen, since each percentage is
        // visible only briefly; 25% and 75% must both turn up within those 4 seconds.
        for (int i = 0; i < 40; ++i)
        {
            PlayerHost.Run(0.1f);
            lProgress.AddRange(Commands.Screens().Split('\n').Where(l => l.Contains("TxtLoading")).Select(l => l.Trim()));
        }

        Assert.Contains("TxtLoading: 25%", lProgress);
        Assert.Contains("TxtLoading: 75%", lProgress);
        Assert.Contains("TxtTitle: Update complete", Commands.Screens());
        Commands.Execute("press BtnChoice1");
        // Ten seconds lets the car come back on the new firmware, reported by both the car and
        // DeviceManager.
        PlayerHost.Run(10f);
        Assert.Equal("1.1.0", BluetoothBridge.Cars[0].FirmwareVersion);
        Assert.Equal("1.1.0", DeviceManager.Instance.ConnectedDevice?.Version);
        Assert.True(DeviceManager.Instance.IsConnectedAndReady);
    }

    [Fact]
    public void ACarWithTooLittleBatteryIsNotUpdated()
    {
        Release("fwp45-production", "1.1.0", "FIRMWARE 1.1.0\n");
        ConnectCar1(20);

        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(2f);

        Assert.Contains("TxtTitle: Battery too low", Commands.Screens());
        // The car stays on 1.0.0, its starting version.
        Assert.Equal("1.0.0", BluetoothBridge.Cars[0].FirmwareVersion);
    }

    [Fact]
    public void ABrokenPackageFailsTheUpdate()
    {
        // A payload other than the FIRMWARE text the working releases carry fails the update and
        // leaves the car on 1.0.0.
        Release("fwp45-production", "1.1.0", "not a firmware");
        ConnectCar1();

        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(2f);

        Assert.Contains("TxtTitle: Update failed", Commands.Screens());
        Assert.Equal("1.0.0", BluetoothBridge.Cars[0].FirmwareVersion);
    }

    [Fact]
    public void WithoutANewerReleaseTheCarIsReadyWithoutAsking()
    {
        Release("fwp45-production", "1.0.0", "FIRMWARE 1.0.0\n");
        // The production release equals the car's 1.0.0, and the newer 2.0.0 sits on the test
        // channel, which is not offered here.
        Release("fwp45-test", "2.0.0", "FIRMWARE 2.0.0\n");

        string lShown = ConnectCar1();
        PlayerHost.Run(4f);

        // Neither the screens at connection nor those four seconds later may contain any Update
        // text.
        Assert.DoesNotContain("Update", lShown + Commands.Screens());
        Assert.True(DeviceManager.Instance.IsConnectedAndReady);
    }

    [Fact]
    public void AReleaseWithoutASignatureIsNotOffered()
    {
        Release("fwp45-production", "1.1.0", "FIRMWARE 1.1.0\n");
        string lFile = Path.Combine(mReleases, "1.1.0-fwp45-production.release");
        // Rewrites the manifest without its signature line.
        File.WriteAllLines(lFile, File.ReadAllLines(lFile).Where(l => !l.StartsWith("signature=")));

        string lShown = ConnectCar1();
        PlayerHost.Run(4f);

        Assert.DoesNotContain("Update", lShown + Commands.Screens());
        Assert.True(DeviceManager.Instance.IsConnectedAndReady);
    }

    [Fact]
    public void APackageThatCannotBeDownloadedFailsTheUpdate()
    {
        Release("fwp45-production", "1.1.0", "FIRMWARE 1.1.0\n");
        // Deleting the payload leaves the manifest in place, so the update is offered but the
        // download fails.
        File.Delete(Path.Combine(mReleases, "1.1.0-fwp45-production.bin"));
        ConnectCar1();

        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(2f);

        Assert.Contains("TxtTitle: Update failed", Commands.Screens());
    }

    [Fact]
    public void ACarWithoutMcppGetsTheBundledPackageAsItsFirstUpdateAndItIsRecorded()
    {
        string lData = World.Boot();
        JalmeVia.GameManagement.GameManager.Instance.ScanForCarToConnect();
        PlayerHost.Run(2f);
        Commands.Execute("press Car3");
        PlayerHost.Run(1f);

        // Two first-choice presses, 5 seconds apart, carry Car3 through the bundled package that
        // brings it to 1.2.1.
        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(5f);
        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(10f);

        Assert.Equal("1.2.1", DeviceManager.Instance.ConnectedDevice?.Version);
        Assert.True(DeviceManager.Instance.IsConnectedAndReady);
        string lEvents = File.ReadAllText(Path.Combine(lData, "analytics.jsonl"));
        // The started event must be in the analytics log at an index no later than the completed
        // one; a missing completed event gives -1 and fails the range.
        Assert.InRange(lEvents.IndexOf("day_zero_ota_started"), 0, lEvents.IndexOf("day_zero_ota_completed"));
    }
}
