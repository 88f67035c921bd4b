// Stand-in for the Unity player and the game's scenes: TitleScene and MainScene built in code, the frames run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using GarraRel;
using GarraRel.Bluetooth.Device;
using System.IO;
using JalmeVia;
using GarraRel.Screens;
using JalmeVia.GameManagement;
using JalmeVia.Screens;
using UnityEngine.UI;
using UnityEngine.Video;
using JalmeVia.ProfileManagement;
using ToolkitAudio;
using UnityEngine.Audio;
using GarraRel.UI;
using JalmeVia.GameManagement.Validations;
using JalmeVia.GameManagement.Versioning;
using Outside.Java;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class PlayerHost
    {
        public const float FRAME = 0.05f;

        /// <summary>
        /// What the scenes' ScreenManager maps: each screen id to its class and layer. An id whose
        /// class the game does not have yet is left out. Settings pauses the game while it shows.
        /// </summary>
        static readonly (EScreen Id, string Class, EScreenLayers Layer)[] SCREENS =
        {
            (EScreen.DefaultBackground, "DefaultBackgroundScreen", EScreenLayers.Background),
            (EScreen.TopBar, "TopBarScreen", EScreenLayers.Hud),
            (EScreen.MainMenu, "MainMenuScreen", EScreenLayers.Foreground),
            (EScreen.Multiplayer, "MultiplayerScreen", EScreenLayers.Foreground),
            (EScreen.Training, "TrainingScreen", EScreenLayers.Foreground),
            (EScreen.Profile, "ProfileScreen", EScreenLayers.Foreground),
            (EScreen.Garage, "GarageScreen", EScreenLayers.Foreground),
            (EScreen.Lobby, "LobbyScreen", EScreenLayers.Foreground),
            (EScreen.Gameplay, "GameplayScreen", EScreenLayers.Foreground),
            (EScreen.MultiplayerResult, "MultiplayerResultScreen", EScreenLayers.Foreground),
            (EScreen.TrainingResult, "TrainingResultScreen", EScreenLayers.Foreground),
            (EScreen.GameHistory, "GameHistoryScreen", EScreenLayers.Foreground),
            (EScreen.Versus, "VersusScreen", EScreenLayers.Foreground),
            (EScreen.Settings, "SettingsPopup", EScreenLayers.Popup),
            (EScreen.AvatarSelection, "AvatarSelectionPopup", EScreenLayers.Popup),
            (EScreen.Cheats, "ScreenDebugCheats", EScreenLayers.Debug),
            (EScreen.Popup_AssemblyInstructions, "AssemblyInstructionsPopup", EScreenLayers.Popup),
            (EScreen.Popup_CarConnectSelection, "CarConnectSelectionPopup", EScreenLayers.Popup),
            (EScreen.Popup_RetryConnection, "RetryConnectionPopup", EScreenLayers.Popup),
            (EScreen.Popup_VideoCinematic, "VideoClipPopup", EScreenLayers.Popup),
            (EScreen.Popup_TrainingPreview, "TrainingPreviewPopup", EScreenLayers.Popup),
            (EScreen.Popup_Information, "InformationPopup", EScreenLayers.Popup),
            (EScreen.Popup_EditScore, "EditScorePopup", EScreenLayers.Popup),
            (EScreen.CarUnitTesting, "CarUnitTestingScreen", EScreenLayers.Foreground),
        };

        static readonly (EScreenLayers Layer, bool Multiple, bool BlockInput)[] LAYERS =
        {
            (EScreenLayers.Background, false, false),
            (EScreenLayers.Foreground, false, false),
            (EScreenLayers.Hud, true, false),
            (EScreenLayers.Loading, false, true),
            (EScreenLayers.Popup, true, true),
            (EScreenLayers.Debug, true, false),
        };

        /// <summary>
        /// The assets that several prefabs link, one of each per scene build.
        /// </summary>
        static SOGameplayConfiguration sGameplayConfiguration;
        static SOIconsConfiguration sAvatars;

        /// <summary>
        /// The managers the game reaches through Instance, in the order they load.
        /// </summary>
        static readonly string[] MANAGERS =
        {
            "EventManager", "Dispatcher", "SaveManager", "InteractionManager", "ScreenManager",
            "NativeBridge", "BluetoothManager", "DeviceManager", "GameManager", "ProfileManager",
            "SoundManager", "MainMenuMusicManager",
        };

        /// <summary>
        /// Starts the game afresh on that data folder: registers the scenes and loads the first.
        /// </summary>
        public static void Boot(string aDataPath)
        {
            Engine.Reset();
            BluetoothBridge.Reset(
                new SimulatedCar { Address = "C0:01", Name = "Octane 01" },
                new SimulatedCar { Address = "C0:02", Name = "Dominus 02", Rssi = -60 },
                new SimulatedCar { Address = "C0:03", Name = "Octane 03", Rssi = -70, Mcpp = false });
            DeviceNative.Reset();
            // Unity's Resources.Load reads assets built from a Resources folder. Here the clip is
            // put straight into the stub's Assets table under the same path, so a load of that
            // path finds it.
            Resources.Assets["Video/AssemblyInstructions/ArenaAssemblyInstructions"] = new VideoClip { name = "Video/AssemblyInstructions/ArenaAssemblyInstructions", frameCount = 480 };
            // In Unity, Application.persistentDataPath, streamingAssetsPath and version are
            // read-only and come from the device and the player settings. This stub lets the host
            // set all three.
            Application.persistentDataPath = aDataPath;
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Application.version = "1.0.0";
            System.IO.Directory.CreateDirectory(aDataPath);
            // Unity's SceneManager has no RegisterBuilder; its scenes come from the build. Here
            // each scene name maps to code that builds its objects when LoadScene asks for it.
            SceneManager.RegisterBuilder("TitleScene", () => new GameObject("Game").AddComponent<Game>());
            SceneManager.RegisterBuilder("MainScene", BuildMainScene);
            SceneManager.LoadScene("TitleScene");
        }

        /// <summary>
        /// The Managers object with one prefab per manager, and the screens' camera.
        /// </summary>
        static void BuildMainScene()
        {
            sGameplayConfiguration = Asset<SOGameplayConfiguration>(File.ReadAllText(Data("GameplayConfiguration.json")));
            sAvatars = Asset<SOIconsConfiguration>(File.ReadAllText(Data("Avatars.json")));
            var lObject = new GameObject("Managers");
            lObject.SetActive(false);
            Managers lManagers = lObject.AddComponent<Managers>();
            var lPrefabs = new List<GameObject>();
            foreach (string lName in MANAGERS)
            {
                Type lType = GameType(lName);
                if (lType == null)
                    continue;
                Component lManager = Prefabs.Create(lType, lName);
                if (lManager is ScreenManager lScreenManager)
                    FillScreenManager(lScreenManager);
                if (lManager is DeviceManager)
                    FillDeviceManager(lManager.gameObject);
                if (lManager is SoundManager lSoundManager)
                    FillSoundManager(lSoundManager);
                if (lManager is GameManager)
                {
                    Prefabs.Set(lManager, "m_DefaultGameConfigurations", DefaultGameConfigurations());
                    Prefabs.Set(lManager, "m_GameplayConfiguration", sGameplayConfiguration);
                }
                if (lManager is ProfileManager)
                {
                    Prefabs.Set(lManager, "m_IconsConfiguration", sAvatars);
                    Prefabs.Set(lManager, "m_CelebrationMoves", CelebrationMoves());
                }
                lPrefabs.Add(lManager.gameObject);
            }
            Prefabs.Set(lManagers, "m_ManagerPrefabs", lPrefabs.ToArray());
            lObject.SetActive(true);
        }

        /// <summary>
        /// The device manager connects by itself only to the car picked last; beside it, the
        /// firmware and battery checks, with the firmware version the game expects.
        /// </summary>
        static void FillDeviceManager(GameObject aDeviceManager)
        {
            Prefabs.Set(aDeviceManager.GetComponent<DeviceManager>(), "m_AutoConnectMode", EAutoConnectionMode.ConnectToAddress);
            Prefabs.Set(aDeviceManager.AddComponent<FirmwareVersionValidator>(), "m_TargetVersion", "1.0.0");
            aDeviceManager.AddComponent<DeviceBatteryValidator>();
            aDeviceManager.AddComponent<JalmeVia.Bluetooth.Debugging.DeviceMonitor>().LogFilePath = "DeviceMonitor.log";
        }

        /// <summary>
        /// A file of the data the game ships.
        /// </summary>
        static string Data(string aFileName)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", aFileName);
        }

        /// <summary>
        /// An asset filled from its JSON, as the editor would load it; each icon a blank placeholder.
        /// </summary>
        static T Asset<T>(string aJson) where T : ScriptableObject
        {
            T lAsset = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(aJson, lAsset);
            if (lAsset is SOIconsConfiguration lIcons)
            {
                for (int i = 0; i < lIcons.GetAvatarIcons().Length; ++i)
                    lIcons.GetAvatarIcons()[i].m_Icon = new Sprite(lIcons.GetAvatarIcons()[i].m_Name);
            }
            return lAsset;
        }

        static SODefaultGameConfiguration[] DefaultGameConfigurations()
        {
            return Assets<SODefaultGameConfiguration>("GameConfigurations.json");
        }

        /// <summary>
        /// The moves, each with a blank placeholder icon.
        /// </summary>
        static JalmeVia.CarMoves.SOCarMove[] CelebrationMoves()
        {
            JalmeVia.CarMoves.SOCarMove[] lMoves = Assets<JalmeVia.CarMoves.SOCarMove>("CelebrationMoves.json");
            foreach (JalmeVia.CarMoves.SOCarMove lMove in lMoves)
                lMove.m_Icon = new Sprite(lMove.m_Name);
            return lMoves;
        }

        /// <summary>
        /// The challenges, each with blank placeholder pictures.
        /// </summary>
        static SOChallengeConfiguration Challenges()
        {
            SOChallengeConfiguration lChallenges = Asset<SOChallengeConfiguration>(File.ReadAllText(Data("Challenges.json")));
            for (int i = 0; i < lChallenges.GetChallengeConfigs().Length; ++i)
            {
                lChallenges.GetChallengeConfigs()[i].imageBlueCar = new Sprite(lChallenges.GetChallengeConfigs()[i].nameLocId + "/Blue");
                lChallenges.GetChallengeConfigs()[i].imageOrangeCar = new Sprite(lChallenges.GetChallengeConfigs()[i].nameLocId + "/Orange");
            }
            return lChallenges;
        }

        static T[] Assets<T>(string aFileName) where T : ScriptableObject
        {
            using (var lDocument = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Data(aFileName))))
                return lDocument.RootElement.EnumerateArray().Select(e => Asset<T>(e.GetRawText())).ToArray();
        }

        /// <summary>
        /// The mixer, with one group and one diffuser per audio type, its music on and off
        /// snapshots, and the sound bank: a blank placeholder clip of its length for each sound.
        /// </summary>
        static void FillSoundManager(SoundManager aSoundManager)
        {
            var lMixer = new AudioMixer { name = "Mixer" };
            Prefabs.Set(aSoundManager, "m_Mixer", lMixer);
            Prefabs.Set(aSoundManager, "m_SnapshotList", new[] { "MusicOn", "MusicOff" }.Select(n => new SoundManager.SSnapshot
                { m_Name = n, m_Snapshot = new AudioMixerSnapshot { name = n, audioMixer = lMixer } }).ToList());
            var lBank = ScriptableObject.CreateInstance<SOAudioBank>();
            using (var lDocument = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Data("Sounds.json"))))
                Prefabs.Set(lBank, "m_Sounds", lDocument.RootElement.EnumerateArray().Select(e => new SoundInfo
                {
                    name = e.GetProperty("name").GetString(),
                    m_Clip = AudioClip.Create(e.GetProperty("name").GetString(), e.GetProperty("seconds").GetInt32() * 44100, 1, 44100, false),
                    m_Type = (EAudioType)e.GetProperty("m_Type").GetInt32(),
                    m_Volume = 1f,
                }).ToList());
            Prefabs.Set(aSoundManager, "m_Banks", new List<SOAudioBank> { lBank });
            Prefabs.Set(aSoundManager, "m_SoundDiffuserList", Enum.GetValues(typeof(EAudioType)).Cast<EAudioType>().Where(t => t != EAudioType.None)
                .Select(t => new SoundManager.SSoundDiffuserInfo
                {
                    m_Name = t.ToString(),
                    m_NbAudioSource = 2,
                    m_IsAutoIncrease = true,
                    m_MixerGroup = new AudioMixerGroup { name = t.ToString(), audioMixer = lMixer },
                    m_SubLayerMixerGroups = new AudioMixerGroup[0],
                }).ToList());
        }

        static void FillScreenManager(ScreenManager aScreenManager)
        {
            var lLayers = new ScreenLayerMap();
            foreach (var lLayer in LAYERS)
            {
                lLayers.m_Entries.Add(new ScreenLayerMap.Entry
                {
                    m_Layer = lLayer.Layer,
                    m_Data = new ScreenLayerData { m_MultipleScreens = lLayer.Multiple, m_BlockInput = lLayer.BlockInput, m_PlaneDistance = 100 - 10 * (int)lLayer.Layer },
                });
            }
            var lScreens = new ScreenMap();
            foreach (var lScreen in SCREENS.Concat(GenericPopups()))
            {
                Type lType = GameType(lScreen.Class);
                if (lType == null)
                    continue;
                var lPrefab = (BaseScreen)Prefabs.Create(lType, lScreen.Id.ToString());
                if (lPrefab is PopupGeneric)
                    Prefabs.Set(lPrefab, "m_PopupButtonMap", PopupButtons());
                if (lPrefab is GameplayScreen lGameplay)
                    MatchPrefabs.FillGameplayScreen(lGameplay, Asset<JalmeVia.RemoteControl.Controls.SOCarControls>(File.ReadAllText(Data("CarControls.json"))), sGameplayConfiguration);
                if (lPrefab is MultiplayerScreen)
                    Prefabs.Set(lPrefab, "m_GameplayConfiguration", sGameplayConfiguration);
                if (lPrefab is LobbyScreen lLobby)
                    MatchPrefabs.FillLobbyScreen(lLobby);
                if (lPrefab is SettingsPopup lSettings)
                    MatchPrefabs.FillSettingsPopup(lSettings, Assets<HtmlText>("HelpTexts.json"));
                if (lPrefab is Brareno.Screens.Debug.ScreenDebugCheats)
                {
                    Button lCheat = Prefabs.Create<Button>("BtnCheatPrefab");
                    var lLabel = new GameObject("Label", typeof(RectTransform));
                    lLabel.transform.SetParent(lCheat.transform);
                    lLabel.AddComponent<Text>();
                    Prefabs.Set(lPrefab, "m_BtnCheatPrefab", lCheat);
                }
                if (lPrefab is GarageScreen lGarage)
                    MatchPrefabs.FillGarageScreen(lGarage);
                if (lPrefab is VersusScreen)
                    Prefabs.Set(lPrefab, "m_Timeout", 3f);
                if (lPrefab is GameplayScreen || lPrefab is TrainingResultScreen || lPrefab is MultiplayerResultScreen || lPrefab is VersusScreen)
                    UnityEngine.Object.Destroy(lPrefab.transform.Find("BtnBack").gameObject);
                if (lPrefab is TrainingScreen)
                {
                    Prefabs.Set(lPrefab, "m_ChallengeConfiguration", Challenges());
                    lPrefab.gameObject.AddComponent<VerticalLayoutGroup>();
                }
                if (lPrefab is VideoClipPopup)
                    Prefabs.Set(lPrefab, "m_CinematicConfiguration", MatchPrefabs.Cinematics());
                if (lPrefab is AssemblyInstructionsPopup)
                    Prefabs.Set(lPrefab, "m_AssemblyStepData", Asset<SOVideoInfo>(File.ReadAllText(Data("AssemblyInstructions.json"))));
                if (lPrefab is AvatarSelectionPopup)
                {
                    Prefabs.Set(lPrefab, "m_IconsConfiguration", sAvatars);
                    ScrollList(lPrefab.transform.Find("ViewportContent"));
                }
                lScreens.m_Entries.Add(new ScreenMap.Entry { m_ScreenId = lScreen.Id, m_Data = new ScreenData { m_Screen = lPrefab, m_DefaultLayer = lScreen.Layer, m_ShouldPauseGame = lScreen.Id == EScreen.Settings } });
            }
            Prefabs.Set(aScreenManager, "m_LayerMap", lLayers);
            Prefabs.Set(aScreenManager, "m_ScreenMap", lScreens);
        }

        /// <summary>
        /// A list's content lays its items out in a scroll view and lets one of them be on.
        /// </summary>
        internal static void ScrollList(Transform aContent)
        {
            aContent.gameObject.AddComponent<ToggleGroup>();
            aContent.gameObject.AddComponent<VerticalLayoutGroup>();
            ScrollRect lScroll = aContent.parent.gameObject.AddComponent<ScrollRect>();
            lScroll.content = (RectTransform)aContent;
            lScroll.viewport = (RectTransform)aContent.parent;
        }

        /// <summary>
        /// The generic popups: waiting ones, the loading one, and the plain one for the rest.
        /// </summary>
        static IEnumerable<(EScreen Id, string Class, EScreenLayers Layer)> GenericPopups()
        {
            foreach (EScreen lId in Enum.GetValues(typeof(EScreen)))
            {
                string lName = lId.ToString();
                if (!lName.StartsWith("Popup_Generic_"))
                    continue;
                string lClass = lName.StartsWith("Popup_Generic_Waiting_") ? "PopupGenericWaiting" : lName.StartsWith("Popup_Generic_Loading_") ? "PopupGenericLoading" : "PopupGeneric";
                yield return (lId, lClass, EScreenLayers.Popup);
            }
        }

        /// <summary>
        /// Where each standard button of a generic popup goes, what it answers and its label.
        /// </summary>
        static PopupButtonMap PopupButtons()
        {
            var lMap = new PopupButtonMap();
            foreach (ECustomPopupButton lButton in Enum.GetValues(typeof(ECustomPopupButton)))
            {
                var lConfig = new PopupGeneric.CustomPopupButtonConfig
                {
                    m_PreferredLocation = lButton == ECustomPopupButton.Cancel || lButton == ECustomPopupButton.No ? PopupGeneric.EButtonLocation.Choice2 : PopupGeneric.EButtonLocation.Choice1,
                    m_PopupResult = lButton == ECustomPopupButton.Cancel ? EPopupResult.Cancel : lButton == ECustomPopupButton.Yes ? EPopupResult.Yes : lButton == ECustomPopupButton.No ? EPopupResult.No : EPopupResult.Ok,
                    m_TextLocId = "UI/POPUP/Button/" + lButton,
                };
                lMap.m_Entries.Add(new PopupButtonMap.Entry { m_Button = lButton, m_Config = lConfig });
            }
            return lMap;
        }

        static Type GameType(string aClassName)
        {
            return typeof(ScreenManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == aClassName);
        }

        public static void Run(float aSeconds)
        {
            Engine.Run(aSeconds, FRAME);
        }
    }
}
