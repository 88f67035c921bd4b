// Stand-in for the Unity editor's part in the screens made of nested parts: the match screen's control layouts, car controls and cinematics, the lobby's places, the garage's sections, the settings' sliders and help texts, linked as the editor would.
using System;
using System.IO;
using JalmeVia;
using JalmeVia.GameManagement;
using JalmeVia.RemoteControl.Controls;
using JalmeVia.Screens;
using JalmeVia.Screens.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Player
{
    public static class MatchPrefabs
    {
        /// <summary>
        /// The joystick layout (a joystick) and the buttons layout (forward, backward, left and
        /// right), each on its panel with a boost button, and the same car controls for each car.
        /// </summary>
        public static void FillGameplayScreen(GameplayScreen aScreen, SOCarControls aControls, SOGameplayConfiguration aConfiguration)
        {
            Type lLayoutType = typeof(GameplayScreen).GetNestedType("SControlsLayout", System.Reflection.BindingFlags.NonPublic);
            Type lCarType = typeof(GameplayScreen).GetNestedType("SCarControlsConfigs", System.Reflection.BindingFlags.NonPublic);
            Array lCars = Array.CreateInstance(lCarType, 2);
            lCars.SetValue(Struct(lCarType, ("m_CarModel", ECarModel.Octane), ("m_ControlsConfigurations", aControls)), 0);
            lCars.SetValue(Struct(lCarType, ("m_CarModel", ECarModel.Dominus), ("m_ControlsConfigurations", aControls)), 1);
            Transform lJoystickPanel = Prefabs.Child("JoystickPanel", aScreen.transform);
            Transform lButtonsPanel = Prefabs.Child("ButtonsPanel", aScreen.transform);
            BaseInputControl lJoystick = Prefabs.Child("Joystick", lJoystickPanel).gameObject.AddComponent<JoystickInputControl>();
            BaseInputControl[] lButtons =
            {
                Hold("BtnForward", lButtonsPanel, EInputControlAction.Throttle, 1f), Hold("BtnBackward", lButtonsPanel, EInputControlAction.Throttle, -1f),
                Hold("BtnLeft", lButtonsPanel, EInputControlAction.Steering, -1f), Hold("BtnRight", lButtonsPanel, EInputControlAction.Steering, 1f),
            };
            Array lLayouts = Array.CreateInstance(lLayoutType, 2);
            lLayouts.SetValue(Layout(lLayoutType, GameplayScreen.EControlsLayout.Joystick, lJoystickPanel, JalmeVia.Bluetooth.Controllers.InputControllerLayoutMode.Single, new[] { lJoystick }, lCars), 0);
            lLayouts.SetValue(Layout(lLayoutType, GameplayScreen.EControlsLayout.Buttons, lButtonsPanel, JalmeVia.Bluetooth.Controllers.InputControllerLayoutMode.DualAxis, lButtons, lCars), 1);
            Prefabs.Set(aScreen, "m_ControlsLayouts", lLayouts);
            Prefabs.Set(aScreen, "m_DefaultLayout", GameplayScreen.EControlsLayout.Joystick);
            Prefabs.Set(aScreen, "m_GameplayConfiguration", aConfiguration);
            aScreen.transform.Find("BtnEditScore").gameObject.SetActive(false);
            Transform lBanner = aScreen.transform.Find("OvertimePanel");
            lBanner.gameObject.SetActive(false);
            var lTrigger = ScriptableObject.CreateInstance<GarraRel.Utility.Unity.Animation.AnimatorStateTrigger>();
            Prefabs.Set(lTrigger, "tag", "overtime");
            // The stub's Animator takes a behaviour added to its Behaviours list at run time;
            // Unity's Animator has no such list, and its state machine behaviours come from the
            // states of its controller.
            lBanner.gameObject.AddComponent<Animator>().Behaviours.Add(lTrigger);
            lBanner.gameObject.AddComponent<BannerAnimation>();
        }

        /// <summary>
        /// The overtime banner's animation: shown for two seconds, then in its Hidden state.
        /// </summary>
        class BannerAnimation : MonoBehaviour
        {
            float mShownAt = -1f;

            void Update()
            {
                if (mShownAt < 0f)
                    mShownAt = Time.time;
                else if (Time.time >= mShownAt + 2f)
                {
                    mShownAt = -1f;
                    GetComponent<Animator>().Play("Hidden");
                }
            }
        }

        /// <summary>
        /// A place for each slot, Blue1 to Orange3, filled as the editor fills one; the places shown
        /// while the lobby is empty in the same layout.
        /// </summary>
        public static void FillLobbyScreen(LobbyScreen aScreen)
        {
            Transform lPlayers = Prefabs.Child("Players", aScreen.transform);
            var lControllers = new LobbyPlayerController[6];
            for (int i = 0; i < 6; ++i)
            {
                lControllers[i] = Prefabs.Child(((JalmeVia.EPlayerSlotId)(1 << i)).ToString(), lPlayers).gameObject.AddComponent<LobbyPlayerController>();
                Prefabs.Fill(lControllers[i], lControllers[i].gameObject, 0);
            }
            Prefabs.Set(aScreen, "m_LobbyPlayerControllers", lControllers);
            Transform lFakes = Prefabs.Child("Fakes", lPlayers);
            aScreen.transform.Find("LobbyPlayerControllerFakeBlue").SetParent(lFakes);
            aScreen.transform.Find("LobbyPlayerControllerFakeOrange").SetParent(lFakes);
        }

        /// <summary>
        /// A tab, a panel and a scrolled list of items for the avatars and for the celebration
        /// moves.
        /// </summary>
        public static void FillGarageScreen(GarageScreen aScreen)
        {
            Type lSectionType = typeof(GarageScreen).GetNestedType("SSection", System.Reflection.BindingFlags.NonPublic);
            Array lSections = Array.CreateInstance(lSectionType, 2);
            GarageScreen.SectionTab[] lTabs = { GarageScreen.SectionTab.Avatars, GarageScreen.SectionTab.CelebrationMoves };
            for (int i = 0; i < 2; ++i)
            {
                var lToggle = Prefabs.Child("Tab" + lTabs[i], aScreen.transform).gameObject.AddComponent<GarraRel.UI.SmartToggle>();
                Prefabs.Child("Label", lToggle.transform).gameObject.AddComponent<TextMeshProUGUI>().text = lTabs[i].ToString();
                Transform lPanel = Prefabs.Child(lTabs[i] + "Panel", aScreen.transform);
                Transform lContent = Prefabs.Child("ViewportContent", Prefabs.Child("Viewport", lPanel));
                PlayerHost.ScrollList(lContent);
                SelectionItem lItem = Prefabs.Create<SelectionItem>(lTabs[i] + "Item");
                lSections.SetValue(Struct(lSectionType, ("m_Section", lTabs[i]), ("m_TabToggle", lToggle), ("m_PanelView", lPanel),
                    ("m_ViewportContent", lContent), ("m_SelectionItemPrefab", lItem)), i);
            }
            Prefabs.Set(aScreen, "m_Sections", lSections);
        }

        /// <summary>
        /// The sound slider sets the sound effects, voices and stingers, the music slider the
        /// music; the help texts are the game's own, the same on each platform; the two control
        /// layout toggles are one group.
        /// </summary>
        public static void FillSettingsPopup(SettingsPopup aPopup, HtmlText[] aHelpTexts)
        {
            Type lSliderType = typeof(SettingsPopup).GetNestedType("SSlider", System.Reflection.BindingFlags.NonPublic);
            foreach (var lSlider in new[] { ("Sound", GarraRel.EAudioType.Sfx | GarraRel.EAudioType.VoiceOver | GarraRel.EAudioType.Stinger), ("Music", GarraRel.EAudioType.Music) })
            {
                Slider lControl = Prefabs.Child("Slider" + lSlider.Item1, aPopup.transform).gameObject.AddComponent<Slider>();
                TextMeshProUGUI lValue = Prefabs.Child("Txt" + lSlider.Item1, lControl.transform).gameObject.AddComponent<TextMeshProUGUI>();
                Prefabs.Set(aPopup, "m_Slider" + lSlider.Item1, Struct(lSliderType, ("m_Slider", lControl), ("m_TxtValue", lValue), ("m_Type", lSlider.Item2)));
            }
            foreach (var lText in new[] { ("Eula", 0), ("Faq", 1), ("PrivacyPolicy", 2) })
            {
                Prefabs.Set(aPopup, "m_" + lText.Item1 + "Android", aHelpTexts[lText.Item2]);
                Prefabs.Set(aPopup, "m_" + lText.Item1 + "IOS", aHelpTexts[lText.Item2]);
            }
            ToggleGroup lControls = aPopup.gameObject.AddComponent<ToggleGroup>();
            foreach (string lToggle in new[] { "ToggleControlJoystick", "ToggleControlButtons" })
                aPopup.transform.Find(lToggle).GetComponent<Toggle>().group = lControls;
        }

        /// <summary>
        /// A blank placeholder clip of two seconds for each cinematic.
        /// </summary>
        public static SOCinematicConfiguration Cinematics()
        {
            var lCinematics = ScriptableObject.CreateInstance<SOCinematicConfiguration>();
            lCinematics.m_Cinematics = Array.ConvertAll((EGameCinematic[])Enum.GetValues(typeof(EGameCinematic)),
                c => new SOCinematicConfiguration.SCinematic { m_Cinematic = c, m_Clip = new VideoClip { name = "Cinematic/" + c, frameCount = 60 } });
            return lCinematics;
        }

        static object Layout(Type aType, GameplayScreen.EControlsLayout aLayout, Transform aPanel, JalmeVia.Bluetooth.Controllers.InputControllerLayoutMode aMode, BaseInputControl[] aControls, Array aCars)
        {
            Button lBoost = Label(Prefabs.Child("BtnBoost", aPanel).gameObject.AddComponent<Button>(), "Boost");
            BoostCooldownButton lCooldown = lBoost.gameObject.AddComponent<BoostCooldownButton>();
            Prefabs.Set(lCooldown, "m_Button", lBoost);
            return Struct(aType, ("m_Layout", aLayout), ("m_Panel", aPanel), ("m_BtnBoost", lBoost), ("m_BoostCooldown", lCooldown),
                ("m_ControllerLayoutMode", aMode), ("m_Controls", aControls), ("m_CarControlsConfigurations", aCars));
        }

        static ButtonInputControl Hold(string aName, Transform aPanel, EInputControlAction aAction, float aValue)
        {
            ButtonInputControl lButton = Prefabs.Child(aName, aPanel).gameObject.AddComponent<ButtonInputControl>();
            lButton.m_Action = aAction;
            lButton.m_Value = aValue;
            return lButton;
        }

        static Button Label(Button aButton, string aText)
        {
            Prefabs.Child("Label", aButton.transform).gameObject.AddComponent<TextMeshProUGUI>().text = aText;
            return aButton;
        }

        static object Struct(Type aType, params (string Field, object Value)[] aFields)
        {
            object lValue = Activator.CreateInstance(aType);
            foreach (var lField in aFields)
                aType.GetField(lField.Field).SetValue(lValue, lField.Value);
            return lValue;
        }
    }
}
