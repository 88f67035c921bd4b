/*
 * Exercises the car connection path. It runs from the scan started by
 * GameManager.ScanForCarToConnect, through the selection popup and DeviceManager's connection and
 * firmware check, to the Android prompts shown when Bluetooth, location permission or location
 * services are unavailable. Tests steer the simulated Bluetooth bridge and device settings through
 * text commands and advance the Player clock with PlayerHost.Run. They read back the screen dump,
 * the simulated cars and the analytics file. The last test sends each command type through the
 * connected robot and compares the raw bytes the car receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraRel.Bluetooth.Device;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.GameManagement;
using Outside.Java;
using Player;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using Xunit;

/// <summary>
/// The car found, picked, connected and checked through DeviceManager and the simulated adapter.
/// </summary>
public class DeviceTests : IDisposable
{
    /// <summary>
    /// One test turns location services off and they are shared state, so they are switched back on
    /// before the world is cleared.
    /// </summary>
    public void Dispose()
    {
        Input.location.isEnabledByUser = true;
        World.Clear();
    }

    /// <summary>
    /// Gives the scan two seconds to list the cars and keeps that screen dump, then presses the
    /// chosen car button and waits five seconds for the connection. The returned text is the list
    /// as it stood before the press. Each address the scan reports is appended to aPicked.
    /// </summary>
    static string PickCar(string aButton, List<string> aPicked)
    {
        GameManager.Instance.ScanForCarToConnect(aPicked.Add);
        PlayerHost.Run(2f);
        string lShown = Commands.Screens();
        Commands.Execute("press " + aButton);
        PlayerHost.Run(5f);
        return lShown;
    }

    [Fact]
    public void APickedCarIsConnectedAuthenticatedCheckedAndReady()
    {
        World.Boot();
        var lPicked = new List<string>();

        string lShown = PickCar("Car2", lPicked);

        // Carriage returns are dropped so the expected listing matches on either line ending.
        Assert.Contains("button Car1 \"Octane 01\"\n  button Car2 \"Dominus 02\"\n  button Car3 \"Octane 03\"", lShown.Replace("\r", ""));
        Assert.Equal(new[] { "C0:02" }, lPicked);
        Assert.True(DeviceManager.Instance.IsConnectedAndReady);
        Assert.True(BluetoothBridge.Cars[1].Authenticated);
        Assert.Equal("1.0.0", DeviceManager.Instance.ConnectedDevice.Version);
        // The first packet the car received is the single 'T' that GetFirmwareCommand sends, as
        // laid out in the packet test below.
        Assert.Equal("T", System.Text.Encoding.ASCII.GetString(BluetoothBridge.Cars[1].Received[0]));
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Popup_CarConnectSelection));

        var lValidator = DeviceManager.Instance.GetComponent<JalmeVia.GameManagement.Versioning.FirmwareVersionValidator>();
        // The private target is set by reflection to 9.0.0 while the car reports 10.0.0. Ordinal
        // string order puts "10.0.0" before "9.0.0", and the assertion still expects no update to
        // be required.
        Prefabs.Set(lValidator, "m_TargetVersion", "9.0.0");
        BluetoothBridge.Cars[1].FirmwareVersion = "10.0.0";
        lValidator.RequestVersion();
        PlayerHost.Run(0.5f);
        Assert.False(lValidator.CheckVersionUpdateRequired());
    }

    static string MainMenuButtons()
    {
        // Keeps only the two main menu button lines from the dump, trimmed and joined with single
        // spaces, so their order follows the dump.
        return string.Join(" ", Commands.Screens().Split('\n').Where(l => l.Contains("button BtnTraining") || l.Contains("button BtnMultiplayer")).Select(l => l.Trim()));
    }

    [Fact]
    public void TheMainMenuFollowsTheCarWhichReconnectsByItself()
    {
        string lData = World.SetupDone();
        World.Boot(lData);
        PlayerHost.Run(2f);
        Commands.Execute("press Car2");
        PlayerHost.Run(5f);
        Assert.Equal("button BtnMultiplayer button BtnTraining", MainMenuButtons());
        var lDisconnected = new List<string>();
        DeviceManager.Instance.DeviceDisconnected += lDisconnected.Add;

        DeviceManager.Instance.FirmwareVersionValidator.RequestVersion();
        // The car is lost while a version request is outstanding, and both menu buttons turn
        // disabled at once. Ten seconds later the car has reconnected without another press, and
        // DeviceDisconnected has fired exactly once with its address.
        Commands.Execute("lose Dominus02");
        Assert.Equal("button BtnMultiplayer (disabled) button BtnTraining (disabled)", MainMenuButtons());
        PlayerHost.Run(10f);
        Assert.Equal("button BtnMultiplayer button BtnTraining", MainMenuButtons());
        Assert.Equal(new[] { "C0:02" }, lDisconnected);

        // Booting again on the same data folder reconnects to C0:02 within six seconds with no car
        // picked, so the chosen car is kept across runs.
        World.Boot(lData);
        PlayerHost.Run(6f);
        Assert.Equal("C0:02", DeviceManager.Instance.ConnectedDevice?.Address);
        Assert.Equal("button BtnMultiplayer button BtnTraining", MainMenuButtons());
    }

    [Fact]
    public void BluetoothOffAsksToSwitchItOnAndTheScanGoesOnOnceItIs()
    {
        World.Boot();
        Commands.Execute("bluetooth off");
        var lPicked = new List<string>();

        GameManager.Instance.ScanForCarToConnect(lPicked.Add);
        PlayerHost.Run(0.2f);
        Assert.Contains("Bluetooth is off", Commands.Screens());
        Commands.Execute("press BtnChoice1");

        Assert.Equal(new[] { "android.settings.SETTINGS" }, DeviceNative.SettingsOpened);
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Popup_CarConnectSelection));
        // The scan resumes once Bluetooth is back, and the callback given before the prompt
        // receives the picked address without a second ScanForCarToConnect call.
        Commands.Execute("bluetooth on");
        PlayerHost.Run(3f);
        Commands.Execute("press Car1");
        Assert.Equal(new[] { "C0:01" }, lPicked);
    }

    [Fact]
    public void ADeniedLocationIsAskedAgainThenSentToTheAppSettingsAndTheScanGoesOnOnTheReturn()
    {
        string lData = World.Boot();
        Commands.Execute("location deny");

        GameManager.Instance.ScanForCarToConnect();
        PlayerHost.Run(3f);
        Assert.Contains("Permission needed", Commands.Screens());
        Commands.Execute("press BtnChoice1");

        Assert.Equal(new[] { "app" }, DeviceNative.SettingsOpened);
        Assert.Equal(0, BluetoothBridge.Cars.Count(c => c.Connected));
        // The analytics file in the data folder records the navigation to the app settings popup,
        // and its last line is the upload marker.
        string[] lAnalytics = System.IO.File.ReadAllLines(System.IO.Path.Combine(lData, "analytics.jsonl"));
        Assert.Contains(lAnalytics, l => l.Contains("\"navigate_to\":\"Popup_Generic_GotoAppSettings\""));
        Assert.Equal("{\"#upload\":true}", lAnalytics.Last());
        // Once permission is granted and the app returns from settings, the same scan goes on and
        // lists the cars.
        Commands.Execute("location allow");
        Commands.Execute("return");
        PlayerHost.Run(3f);
        Assert.Contains("button Car1 \"Octane 01\"", Commands.Screens());
    }

    [Fact]
    public void LocationServicesOffAskToSwitchThemOn()
    {
        World.Boot();
        Input.location.isEnabledByUser = false;

        GameManager.Instance.ScanForCarToConnect();
        PlayerHost.Run(1f);
        Assert.Contains("Location is off", Commands.Screens());
        Commands.Execute("press BtnChoice1");

        Assert.Equal(new[] { "android.settings.LOCATION_SOURCE_SETTINGS" }, DeviceNative.SettingsOpened);
    }

    [Fact]
    public void EachCommandPacketReachesTheCarAsLaidOut()
    {
        World.Boot();
        PickCar("Car1", new List<string>());
        JalmeVia.Bluetooth.Robot lRobot = DeviceManager.Instance.ConnectedDevice.Robot;
        SimulatedCar lCar = BluetoothBridge.Cars[0];
        lCar.Received.Clear();

        // DirectDrive with left power 0.5 and right power -1 goes out as these four bytes,
        // carrying 50 and 100 as the values. Most packets below are expected to be followed by
        // this same drive packet; the time, message, countdown and firmware packets are not.
        var lDrive = new byte[] { (byte)'M', 50, (byte)'Q', 100 };
        // The time request turns 125 seconds into 2 and 5, that is 2 minutes 5 seconds, then two
        // zero bytes. The message packet repeats the slot byte, then carries the two message bytes
        // padded with zeros to 11 bytes in all.
        var lPackets = new List<(GarraRel.Bluetooth.Commands.RobotCommand, byte[])>
        {
            (new DirectDriveCommand { LeftPower = 0.5f, RightPower = -1f }, lDrive),
            (new SetIconIdCommand_Packet1 { CarIconId = 7 }, new byte[] { (byte)'C', 7 }.Concat(lDrive).ToArray()),
            (new MasterSlaveSelectCommand_Packet2 { Hosting = MasterSlaveSelectCommand_Packet2.HostingType.Master, GameStartCountdown = 3.5f }, new byte[] { (byte)'X', (byte)'0', 1, 94 }.Concat(lDrive).ToArray()),
            (new GameInviteCommand_Packet4(), new byte[] { (byte)'I' }.Concat(lDrive).ToArray()),
            (new AcceptRejectSelectCommand_Packet6 { PlayerAccept = AcceptRejectSelectCommand_Packet6.PlayerJoinAccept.Reject }, new byte[] { (byte)'X', 51 }.Concat(lDrive).ToArray()),
            (new SetGameConfigurationCommand_Packet3 { Configuration = GameManager.Instance.GetDefaultGameConfiguration(JalmeVia.GameManagement.EGameMode.Training).Config, RoomId = 2, CarSpeed = JalmeVia.Bluetooth.Controllers.EControlSpeed.Fast }, new byte[] { (byte)'G', 0b1, (byte)'2', (byte)'2' }.Concat(lDrive).ToArray()),
            (new GameActionCommand_Packet7 { Action = GameActionCommand_Packet7.GameAction.Pause }, new byte[] { (byte)'D', 3 }.Concat(lDrive).ToArray()),
            (new RequestTimeCommand_Packet8 { TotalSeconds = 125 }, new byte[] { (byte)'T', 2, 5, 0, 0 }),
            (new MessageCommand_Packet10 { TargetSlotId = JalmeVia.EPlayerSlotId.Orange1, MessageBytes = new byte[] { 1, 2 } }, new byte[] { (byte)'W', (byte)JalmeVia.EPlayerSlotId.Orange1, (byte)JalmeVia.EPlayerSlotId.Orange1, 1, 2, 0, 0, 0, 0, 0, 0 }),
            (new EnableRadioCommCommand_Packet14 { EnableRadioSystem = true }, new byte[] { (byte)'E', (byte)'1' }.Concat(lDrive).ToArray()),
            (new StartCountdownCommand_Packet19(), new byte[] { (byte)'U' }),
            (new GetFirmwareCommand(), new byte[] { (byte)'T' }),
        };

        // All commands are queued before one 0.1-second run, and the car's received list must
        // equal the expected arrays in the same order; the earlier Clear keeps the connection's
        // own packets out of it.
        foreach (var lPacket in lPackets)
            lRobot.SendCommand(lPacket.Item1);
        PlayerHost.Run(0.1f);

        Assert.Equal(lPackets.Select(p => p.Item2), lCar.Received);
    }
}
