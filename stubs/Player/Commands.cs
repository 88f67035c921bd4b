// Stand-in for the player's fingers and eyes: typed commands act on the visible screens, which are printed as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using JalmeVia.RemoteControl.Controls;
using Outside.Java;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Commands
    {
        public const string HELP = "commands: screens | press NAME | toggle NAME | set NAME VALUE | back | wait SECONDS"
            + " | bluetooth on|off | location allow|deny | lose CAR | battery CAR PERCENT"
            + " | joystick X Y | hold NAME | release NAME | goal A|B"
            + " | player join|ready|leave|start|end|lobby|full|host [goals|training]|nohost | sounds | return | quit";

        /// <summary>
        /// Runs one command line and a few frames after it; returns what to print, or that the
        /// line can't be read.
        /// </summary>
        public static string Execute(string aLine)
        {
            try
            {
                return Run(aLine);
            }
            catch (FormatException lError)
            {
                return lError.Message;
            }
        }

        /// <summary>
        /// The number at that place on the line.
        /// </summary>
        static float Number(string[] aWords, int aIndex)
        {
            if (aIndex < aWords.Length && float.TryParse(aWords[aIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out float lNumber))
                return lNumber;
            throw new FormatException("can't read \"" + string.Join(" ", aWords) + "\": a number is needed after " + string.Join(" ", aWords.Take(aIndex)));
        }

        static string Run(string aLine)
        {
            string[] lWords = aLine.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length == 0)
                return "";
            int lSettingsOpened = DeviceNative.SettingsOpened.Count;
            // Application.OpenedUrls exists only in this stub; Unity's Application keeps no record
            // of opened URLs.
            int lUrlsOpened = Application.OpenedUrls.Count;
            string lResult;
            switch (lWords[0].ToLowerInvariant())
            {
                case "screens":
                    return Screens();
                case "press":
                    string lGuiLabel = string.Join(" ", lWords.Skip(1));
                    // GUI.Drawn and GUI.PendingPress exist only in this stub; Unity's GUI class
                    // keeps no list of the labels it drew and offers no way to press a button from
                    // code.
                    if (GUI.Drawn.Contains("[" + lGuiLabel + "]"))
                    {
                        GUI.PendingPress = lGuiLabel;
                        lResult = "press " + lGuiLabel;
                        break;
                    }
                    // PointerEventData is built here with no arguments, which this stub allows;
                    // Unity's PointerEventData has no such constructor and must be given an
                    // EventSystem.
                    lResult = Act<Button>(lWords, b => { var e = new PointerEventData(); b.OnPointerDown(e); b.OnPointerClick(e); b.OnPointerUp(e); });
                    break;
                case "toggle":
                    lResult = Act<Toggle>(lWords, t => t.OnPointerClick(new PointerEventData()));
                    break;
                case "set":
                    float lValue = Number(lWords, 2);
                    lResult = Act<Slider>(lWords, s => s.value = lValue);
                    break;
                case "back":
                    // Input.PressKey exists only in this stub; Unity's Input class can only be
                    // read and has no way to feed it a key press.
                    Input.PressKey(KeyCode.Escape);
                    lResult = "back";
                    break;
                case "bluetooth":
                    BluetoothBridge.SetBluetooth(lWords.Length > 1 && lWords[1] == "on");
                    lResult = "bluetooth " + (BluetoothBridge.BluetoothOn ? "on" : "off");
                    break;
                case "location":
                    DeviceNative.PermissionAnswer = lWords.Length > 1 && lWords[1] == "deny" ? 0 : 1;
                    lResult = "location permission " + (DeviceNative.PermissionAnswer == 0 ? "denied" : "allowed");
                    break;
                case "lose":
                case "battery":
                    SimulatedCar lCar = BluetoothBridge.Cars.FirstOrDefault(c => lWords.Length > 1 && (c.Name.Replace(" ", "") == lWords[1] || c.Address == lWords[1]));
                    if (lCar == null)
                        return "cars: " + string.Join(", ", BluetoothBridge.Cars.Select(c => c.Name.Replace(" ", "") + (c.Connected ? " (connected)" : "")));
                    if (lWords[0] == "lose")
                        BluetoothBridge.LoseCar(lCar);
                    else
                    {
                        lCar.Battery = (int)Number(lWords, 2);
                        BluetoothBridge.Notify(lCar, lCar.GameInfo());
                    }
                    lResult = lWords[0] + " " + lCar.Name;
                    break;
                case "joystick":
                    JoystickInputControl lJoystick = VisibleScreens().SelectMany(s => s.GetComponentsInChildren<JoystickInputControl>()).FirstOrDefault();
                    if (lJoystick == null || lWords.Length < 3)
                        return "no joystick on the screens (usage: joystick X Y, each from -1 to 1)";
                    lJoystick.Position = new Vector2(Number(lWords, 1), Number(lWords, 2));
                    PlayerHost.Run(0.2f);
                    return "joystick at " + lJoystick.Position.x + " " + lJoystick.Position.y + Drive();
                case "hold":
                case "release":
                    ButtonInputControl lHeld = VisibleScreens().SelectMany(s => s.GetComponentsInChildren<ButtonInputControl>())
                        .FirstOrDefault(b => lWords.Length > 1 && string.Equals(b.name, lWords[1], StringComparison.OrdinalIgnoreCase));
                    if (lHeld == null)
                        return "no such control button on the screens";
                    lHeld.IsHeld = lWords[0] == "hold";
                    PlayerHost.Run(0.2f);
                    return lWords[0] + " " + lHeld.name + Drive();
                case "goal":
                    SimulatedCar lScoring = BluetoothBridge.Cars.FirstOrDefault(c => c.Connected);
                    if (lScoring == null || lWords.Length < 2)
                        return "usage: goal A|B, with a car connected";
                    if (lWords[1].ToUpperInvariant() == "A")
                        lScoring.GoalsA++;
                    else
                        lScoring.GoalsB++;
                    lResult = "a ball in goal " + lWords[1].ToUpperInvariant();
                    PlayerHost.Run(1f);
                    break;
                case "sounds":
                    return Sounds();
                case "player":
                    SimulatedCar lRoom = BluetoothBridge.Cars.FirstOrDefault(c => c.Connected);
                    if (lRoom == null || lWords.Length < 2)
                        return "usage: player join|ready|leave|start|end|lobby|full|host [goals|training]|nohost, with a car connected";
                    lResult = Simulate(lRoom, lWords);
                    break;
                case "return":
                    if (!DeviceNative.InSettings)
                        return "the app is open";
                    DeviceNative.InSettings = false;
                    Engine.ApplicationPause(false);
                    lResult = "back in the app";
                    break;
                case "wait":
                    PlayerHost.Run(lWords.Length > 1 ? Number(lWords, 1) : 1f);
                    return "waited";
                default:
                    return HELP;
            }
            PlayerHost.Run(0.2f);
            foreach (string lPage in DeviceNative.SettingsOpened.Skip(lSettingsOpened))
                lResult += "\n(the phone opens its settings: " + lPage + "; the app is paused until you type return)";
            if (!DeviceNative.InSettings && DeviceNative.SettingsOpened.Count > lSettingsOpened)
            {
                DeviceNative.InSettings = true;
                Engine.ApplicationPause(true);
            }
            foreach (string lUrl in Application.OpenedUrls.Skip(lUrlsOpened))
                lResult += "\n(the phone opens " + lUrl + ")";
            return lResult;
        }

        /// <summary>
        /// The other players nearby, as the car's radio hears them: one joins the room (the next
        /// free slot, orange and blue in turn) and shows its icon, all of them get ready, the last
        /// one leaves, the host starts the game, ends it or goes back to the lobby, five others
        /// fill the room, another car hosts a game (timed, for goals, or a training) or none does.
        /// </summary>
        static string Simulate(SimulatedCar aCar, string[] aWords)
        {
            byte lLast = new byte[] { 8, 2, 16, 4, 32 }.LastOrDefault(s => (aCar.RoomSlots & s) != 0 && s != aCar.OwnSlot);
            switch (aWords[1])
            {
                case "join":
                case "full":
                    if (aCar.NextFreeSlot() == 0)
                        return "the room is full";
                    byte lSlot;
                    do
                    {
                        lSlot = aCar.NextFreeSlot();
                        aCar.RoomSlots |= lSlot;
                        aCar.Icons[Array.IndexOf(SimulatedCar.SLOTS, lSlot)] = (byte)(lSlot % 7 + 1);
                    }
                    while (aWords[1] == "full" && aCar.NextFreeSlot() != 0);
                    BluetoothBridge.Notify(aCar, new byte[] { (byte)'H' }.Concat(aCar.Icons).ToArray());
                    BluetoothBridge.Notify(aCar, aCar.LobbyEvent(0));
                    return aWords[1] == "full" ? "five players are in the room" : "a player joins on slot " + lSlot;
                case "ready":
                    foreach (byte lReady in SimulatedCar.SLOTS.Where(s => (aCar.RoomSlots & s) != 0 && s != aCar.OwnSlot))
                        BluetoothBridge.Notify(aCar, new byte[] { (byte)'W', lReady, 0, lReady });
                    return "the other players are ready";
                case "leave":
                    aCar.RoomSlots &= (byte)~lLast;
                    BluetoothBridge.Notify(aCar, aCar.LobbyEvent(0));
                    return "the player on slot " + lLast + " leaves";
                case "start":
                    aCar.GoalsA = aCar.GoalsB = 0;
                    aCar.TimeLeft = (aCar.ConfigFlags & 0b10) != 0 ? 0 : 300;
                    aCar.State = 3;
                    return "the host starts the game";
                case "end":
                    aCar.State = 5;
                    return "the host's game ends";
                case "lobby":
                    aCar.State = 0;
                    return "the host goes back to the lobby";
                case "host":
                    aCar.OtherHost = true;
                    aCar.Icons[0] = 3;
                    aCar.OtherHostFlags = (byte)(aWords.Length < 3 ? 0 : aWords[2] == "goals" ? 0b10 : aWords[2] == "training" ? 0b1 : 0);
                    return "another car hosts a game";
                default:
                    aCar.OtherHost = false;
                    aCar.RoomSlots = 0;
                    return "no other car hosts a game";
            }
        }

        /// <summary>
        /// The sounds playing and the mixer's volumes.
        /// </summary>
        static string Sounds()
        {
            if (!ToolkitAudio.SoundManager.IsInstantiated)
                return "(no sound)";
            IEnumerable<string> lPlaying = ToolkitAudio.SoundManager.Instance.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name);
            UnityEngine.Audio.AudioMixer lMixer = ToolkitAudio.SoundManager.Instance.GetComponentsInChildren<AudioSource>().Select(a => a.outputAudioMixerGroup?.audioMixer).FirstOrDefault(m => m != null);
            IEnumerable<string> lVolumes = new[] { "Sfx", "Music" }.Select(t => t + "Volume " + (lMixer != null && lMixer.GetFloat(t + "Volume", out float lValue) ? lValue.ToString("0.#", CultureInfo.InvariantCulture) + " dB" : "-"));
            return "playing: " + string.Join(", ", lPlaying) + "\n" + string.Join(", ", lVolumes);
        }

        /// <summary>
        /// The wheel powers the connected car was sent last, from -100 to 100.
        /// </summary>
        static string Drive()
        {
            byte[] lDrive = BluetoothBridge.Cars.FirstOrDefault(c => c.Connected)?.Received.LastOrDefault(p => p.Length == 4 && (p[0] == 'M' || p[0] == 'P'));
            return lDrive == null ? "" : "\n(the car drives: left " + (lDrive[0] == 'P' ? -lDrive[1] : lDrive[1]) + ", right " + (lDrive[2] == 'Q' ? -lDrive[3] : lDrive[3]) + ")";
        }

        /// <summary>
        /// The visible screens, top first.
        /// </summary>
        static List<BaseScreen> VisibleScreens()
        {
            if (!ScreenManager.IsInstantiated)
                return new List<BaseScreen>();
            return Enum.GetValues(typeof(EScreenLayers)).Cast<EScreenLayers>().Reverse()
                .SelectMany(l => ScreenManager.Instance.GetAllScreenFromLayer(l)).ToList();
        }

        static string Act<T>(string[] aWords, Action<T> aAction) where T : Selectable
        {
            if (aWords.Length < 2)
                return "which one?";
            T lControl = VisibleScreens().SelectMany(s => s.GetComponentsInChildren<T>())
                .FirstOrDefault(c => string.Equals(c.name, aWords[1], StringComparison.OrdinalIgnoreCase) || string.Equals(c.transform.parent?.name + "/" + c.name, aWords[1], StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Label(c)?.Replace(" ", ""), aWords[1], StringComparison.OrdinalIgnoreCase));
            if (lControl == null)
                return "no " + aWords[1] + " on the screens";
            if (!lControl.IsInteractable())
                return aWords[1] + " can't be used now";
            aAction(lControl);
            return aWords[0] + " " + lControl.name;
        }

        /// <summary>
        /// The text that names a control: its own label, or the one beside it in its parent.
        /// </summary>
        static string Label(Component aControl)
        {
            TMP_Text lLabel = aControl.GetComponentInChildren<TMP_Text>() ?? aControl.transform.parent?.GetComponentInChildren<TMP_Text>();
            string lText = lLabel?.text ?? aControl.GetComponentInChildren<Text>()?.text;
            return string.IsNullOrEmpty(lText) ? null : lText;
        }

        /// <summary>
        /// A control's name, with its parent's when the screen has another of that name.
        /// </summary>
        static string Name<T>(T aControl, BaseScreen aScreen) where T : Component
        {
            bool lTwice = aScreen.GetComponentsInChildren<T>().Count(c => c.name == aControl.name) > 1;
            return lTwice ? aControl.transform.parent.name + "/" + aControl.name : aControl.name;
        }

        public static string Screens()
        {
            var lText = new StringBuilder();
            foreach (BaseScreen lScreen in VisibleScreens())
            {
                lText.AppendLine("[" + lScreen.Layer + "] " + lScreen.ScreenId);
                var lLabels = new HashSet<Component>();
                foreach (Button lButton in lScreen.GetComponentsInChildren<Button>())
                {
                    TMP_Text lLabel = lButton.GetComponentInChildren<TMP_Text>();
                    lLabels.Add(lLabel);
                    string lCaption = lLabel?.text ?? lButton.GetComponentInChildren<Text>()?.text;
                    lText.AppendLine("  button " + Name(lButton, lScreen) + (string.IsNullOrEmpty(lCaption) ? "" : " \"" + lCaption + "\"") + (lButton.IsInteractable() ? "" : " (disabled)"));
                }
                foreach (Toggle lToggle in lScreen.GetComponentsInChildren<Toggle>())
                {
                    TMP_Text lLabel = lToggle.transform.parent.GetComponentInChildren<TMP_Text>();
                    lLabels.Add(lLabel);
                    lText.AppendLine("  toggle " + lToggle.name + (Label(lToggle) == null ? "" : " \"" + Label(lToggle) + "\"") + (lToggle.isOn ? " on" : " off"));
                }
                foreach (Slider lSlider in lScreen.GetComponentsInChildren<Slider>())
                    lText.AppendLine("  slider " + lSlider.name + " = " + lSlider.value.ToString("0.##", CultureInfo.InvariantCulture));
                foreach (TMP_Text lLabel in lScreen.GetComponentsInChildren<TMP_Text>().Where(t => !lLabels.Contains(t) && t.text.Length > 0))
                    lText.AppendLine("  " + Name(lLabel, lScreen) + ": " + lLabel.text);
                foreach (Text lLabel in lScreen.GetComponentsInChildren<Text>().Where(t => t.text.Length > 0 && t.GetComponentInParent<Button>() == null))
                    lText.AppendLine("  " + lLabel.name + ": " + lLabel.text);
                // Animator.Integers exists only in this stub; Unity's Animator has no such
                // collection, and its integer parameters are read one at a time with GetInteger.
                foreach (Animator lAnimator in lScreen.GetComponentsInChildren<Animator>().Where(a => a.Integers.Count > 0))
                    lText.AppendLine("  " + lAnimator.name + ": " + string.Join(", ", lAnimator.Integers.Select(p => p.Key + "=" + p.Value)));
            }
            if (GUI.Drawn.Count > 0)
                lText.AppendLine("[debug GUI] " + string.Join(" ", GUI.Drawn));
            return lText.Length == 0 ? "(no screen)" : lText.ToString().TrimEnd();
        }
    }
}
