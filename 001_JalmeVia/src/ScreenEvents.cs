/*
 * Shared identifiers and inspector data for the UI screen system: ids for buttons, popup buttons
 * and results, screens, history modes and layers, plus the global game events. ScreenData links a
 * screen to its default layer, its background car visibility and a pause flag, and ScreenLayerData
 * holds the settings of one layer. The screen enum has explicit gaps in its numbering, so its
 * values are not a dense range.
 */
using UnityEngine;

public enum EButtonId
{
    /// <summary>
    /// None is zero, the default of an unset button id.
    /// </summary>
    None,

    // Menu Bar
    MenuBarBack,
    MenuBarSkip,
    MenuBarHelp,
    MenuBarPause,

    // Popup
    PopupOk,
    PopupCancel,
    PopupAbandon,
    PopupRestart,

    // Generic
    GenericPrevious,
    GenericNext,
    GenericRetry,

    // IdleScreen
    MainMenuPlay,
    MainMenuGarage,
    BuyItem,

    // IntroScreen
    StartGame,
    GoToInstructions,

    // MainMenuScreen
    GoToChampionships,
    GoToMiniGames,
    GoToPitStop,
    GoToOpenPlay,
    GoToGarage,
    // ProfileScreen
    GoToOptimize,
    GoToCustomize,
    GoToSettings,

    // SettingsScreen
    GoToConnection,
    ResetProgression,
    GoToTermsOfUse

}

public enum ECustomPopupButton
{
    Ok,
    Cancel,
    Yes,
    No,
    Continue,
    Next,
    Quit,
    Retry,
    Skip,
    Leave,
    Join,
    Create,
    Enable
}

public enum EScreen
{
    DefaultBackground,
    TopBar,
    MainMenu,
    Multiplayer,
    Training,
    Profile,
    Garage,
    Lobby,
    /// <summary>
    /// The explicit 9 skips 8, which no member takes after Lobby at 7; later members count on from
    /// here, so TrainingPreview is 18.
    /// </summary>
    Gameplay = 9,
    MultiplayerResult,
    TrainingResult,
    GameHistory,
    Settings,
    AvatarSelection,
    Versus,
    Cheats,
    CarUnitTesting,
    TrainingPreview,

    /// <summary>
    /// Popups restart at 21, leaving 19 and 20 unused; Popup_EditScore ends this group at 26.
    /// </summary>
    Popup_AssemblyInstructions = 21,
    Popup_CarConnectSelection,
    Popup_RetryConnection,
    Popup_VideoCinematic,
    Popup_TrainingPreview,
    Popup_Information,
    Popup_EditScore,


    /// <summary>
    /// Generic popups restart at 30, leaving 27 to 29 unused; Popup_Generic_LocationEnabled ends
    /// the enum at 50.
    /// </summary>
    Popup_Generic_Waiting_GamePaused = 30,
    Popup_Generic_BluetoothEnabled,
    Popup_Generic_HostLeft,
    Popup_Generic_GameReset,
    Popup_Generic_GameResume,
    Popup_Generic_Waiting_GoalDisconnected,
    Popup_Generic_Waiting_GameCreationWaiter,
    Popup_Generic_GameAlreadyCreated,
    Popup_Generic_NoMultiplayerGame,
    Popup_Generic_RoomFull,
    Popup_Generic_QuitMatch,
    Popup_Generic_PairNewCar,
    Popup_Generic_ScanLocation,
    Popup_Generic_GotoAppSettings,
    Popup_Generic_GoalDisconnected,
    Popup_Generic_Waiting_GoalNeedAdjust,
    Popup_Generic_FirmwareUpdateAvailable,
    Popup_Generic_Loading_FirmwareUpdateProgress,
    Popup_Generic_FirmwareUpdateCompleted,
    Popup_Generic_FirmwareUpdateFailed,
    Popup_Generic_LocationEnabled,
}
/// <summary>
/// Button sets a popup can show; EPopupResult below names the matching choices, with None when no
/// choice is made.
/// </summary>
public enum EPopupButtons
{
    None,
    OkOnly,
    OkCancel,
    YesNo
}

public enum EPopupResult
{
    None,
    Ok,
    Cancel,
    Yes,
    No,
}

public enum EScreenHistory
{
    None,
    Register,
    Clear,
    ClearAndRegister
}

/// <summary>
/// Declaration order gives Background 0 up to Debug 5.
/// </summary>
public enum EScreenLayers
{
    Background,
    Foreground,
    Hud,
    Loading,
    Popup,
    Debug
}

/// <summary>
/// System.Serializable lets Unity save this struct and edit it in the inspector, for example as an
/// array element.
/// </summary>
[System.Serializable]
public struct ScreenData
{
    public ToolkitUI.ScreenManagement.BaseScreen m_Screen;
    public EScreenLayers m_DefaultLayer;
    /// <summary>
    /// Ignored is zero, so a default ScreenData leaves the background car visibility unchanged.
    /// </summary>
    public BackgroundCarVisibility m_BackgroundCarVisibility;
    public bool m_ShouldPauseGame;
}

/// <summary>
/// Serializable so each layer's settings can be edited in the inspector, where the tooltips appear.
/// </summary>
[System.Serializable]
public struct ScreenLayerData
{
    [Tooltip("If checked, this layer can support more than one screen in same time.")]
    public bool m_MultipleScreens;
    [Tooltip("If Checked, this layer will block all input.")]
    public bool m_BlockInput;
    [Tooltip("Determine where is in 3D world in case we want to show 3d object between UI.")]
    public float m_PlaneDistance;
}

/// <summary>
/// Global game events
/// </summary>
public enum EGlobalEvent
{
    /// <summary>
    /// No member has an explicit value, so inserting one renumbers every later event;
    /// OnLoadingStarted is 0.
    /// </summary>
    OnLoadingStarted,
    OnLoadingProgress,
    OnLoadingEnded,

    OnGameConfigurationReceived,
    OnGameCarSpeedConfigurationReceived,
    OnGameStarting,
    OnGameStarted, // Single, Multiplayer
    OnGameEnding,
    OnGameEnded,
    OnGamePaused,
    OnGameReset,

    OnGoalScored,
    OnGameTimeUpdated,
    OnGameTimeUp,
    OnGameOvertimeStarted,
    OnGoalBatteryChanged,

    OnLeaveGame,
    OnPlayerIconChanged,
    OnPlayerLobbyInfoChanged,

    OnGoalConnectionStateChanged,

    // Multiplayer event
    OnRoomFullResponse,
    OnAlreadyHaveHostResponse,
    OnNoGameCreatedResponse,
    OnPlayerJoined,
    OnReadyPlayersChanged,
    OnPlayerLost,
    OnPlayerRejoined,
    OnPlayerLeft,
    OnHostPlayerLeft,
    OnAllPlayerReady,
    OnPlayerBatteryChanged,
    OnGameActionChanged,


    // Bluetooth event
    OnBLEReady, // If ble is enable and reconize on the device.
    OnDeviceConnected,
    OnDeviceDisconnected,
    OnDeviceScanResults,
    OnDeviceVersionReceived,
    OnDeviceBatteryChanged,
    OnDeviceSignalStrengthChanged,
    OnSaveGameLoad,
    OnSaveGameSave,
    OnSaveGameReset,

    OnLanguageChanged,
    OnBackgroundCarWantedVisibilityChanged,
    OnControlLayoutChanged,
}

/// <summary>
/// The zero value is Ignored, which any unset field of this type takes.
/// </summary>
public enum BackgroundCarVisibility
{
    Ignored,// Inherit from previous car visibility determine. Just don't do anything.
    Visible,
    NotVisible
}
