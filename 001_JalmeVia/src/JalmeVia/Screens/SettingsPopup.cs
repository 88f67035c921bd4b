/*
 * Drives the settings popup, which shows the app and firmware versions, edits the sound and music
 * volumes, switches the controls layout and opens the help, leave-match and pairing flows. On show
 * it picks an animator layout from the match state, loads the saved settings into the controls,
 * and only then attaches listeners, so that loading does not trigger them. Slider moves go through
 * UpdateVolume, which stores the volume on the slider struct and sets the mixer. On hide it
 * detaches every listener and writes the volumes to the save, sending an analytics event if the
 * controls layout changed while the popup was open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarraRel;
using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using GarraRel.Screens;
using GarraRel.UI;
using GarraRel.Utility.Attributes;
using GarraRel.Utility.Extensions;
using GarraRel.Utility.Unity;
using I2.Loc;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using TD;
using TMPro;
using ToolkitAudio;
using ToolkitEvent;
using ToolkitUI;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

namespace JalmeVia.Screens
{
    public class SettingsPopup : BasePopup
    {
		/// <summary>
		/// The numeric value is written to the content animator's integer "State" parameter: 0
		/// outside a match, 1 while a match is starting, running or paused.
		/// </summary>
		private enum Layout : int
		{
			Default = 0,
			Gameplay = 1
		}

		/// <summary>
		/// Holds the controls layout as read when the popup opened, so SaveSettings can tell
		/// whether the user changed it.
		/// </summary>
		private struct SUserInfoCache
		{
			public GameplayScreen.EControlsLayout ControlsLayout;
		}

		/// <summary>
		/// Ties one UI slider to the mixer channels it controls; mVolume keeps the last volume
		/// applied, which SaveSettings writes to the save.
		/// </summary>
		[Serializable]
		private struct SSlider
		{
			public Slider m_Slider;
			public TextMeshProUGUI m_TxtValue;
			public Image m_ImgNormal;
			public Image m_ImgMute;
			/// <summary>
			/// May hold several EAudioType flags, and each flag that is set receives the same
			/// volume.
			/// </summary>
			[MaskField] public EAudioType m_Type;

			[HideInInspector] public float mVolume;
		}

		/// <summary>
		/// The lowest 0.07 of the slider's travel maps to volume 0; the divisor 0.93 equals 1 minus
		/// this offset, so a slider value of 1 maps to a volume of 1.
		/// </summary>
		private const float SLIDER_MIN_OFFSET = 0.07f;

		[Header("Default")]
		[SerializeField] private Button m_BtnClose;
		[SerializeField] private Animator m_ContentAnimator;

		[Header("Versions")]
		[SerializeField] private TextMeshProUGUI m_AppVersion;
		[SerializeField] private TextMeshProUGUI m_FirmwareVersion;

		[Header("Volumes & Vibration")]
		[SerializeField] private SSlider m_SliderSound;
		[SerializeField] private SSlider m_SliderMusic;

		[Header("Controls Schemes")]
		[SerializeField] private SmartToggle m_ToggleControlJoystick;
		[SerializeField] private SmartToggle m_ToggleControlButtons;

		[Header("Buttons")]
		[SerializeField] private Button m_BtnLeaveGame;
		[SerializeField] private Button m_BtnPairNewCar;

		[Header("Help Links & Tools")]
		[SerializeField] private Button m_BtnEula;
		[SerializeField] private Button m_BtnFAQ;
		[SerializeField] private Button m_BtnPrivacy;
		[SerializeField] private Button m_BtnAssemblyInstructions;
		[SerializeField] HtmlText m_EulaAndroid;
		[SerializeField] HtmlText m_EulaIOS;
		[SerializeField] HtmlText m_PrivacyPolicyAndroid;
		[SerializeField] HtmlText m_PrivacyPolicyIOS;
		[SerializeField] HtmlText m_FaqAndroid;
		[SerializeField] HtmlText m_FaqIOS;

		private SUserInfoCache mUserInfoCache;

		/// <summary>
		/// Every EAudioType value, checked against each slider's mask in UpdateVolume.
		/// </summary>
		private readonly EAudioType[] mAvailableAudioTypes = System.Enum.GetValues(typeof(EAudioType)).Cast<EAudioType>();

		#region UNITY_EDITOR

		private void Awake()
		{
			m_BtnClose.ValidateMissingLink();

			m_BtnAssemblyInstructions.ValidateMissingLink();

			m_BtnLeaveGame.ValidateMissingLink();
			m_BtnPairNewCar.ValidateMissingLink();

			m_BtnEula.ValidateMissingLink();
			m_BtnFAQ.ValidateMissingLink();
			m_BtnPrivacy.ValidateMissingLink();
			m_BtnAssemblyInstructions.ValidateMissingLink();
		}

		#endregion

		protected override void OnBeforeShow()
		{
			// Any match state other than Starting, Running or Paused counts as outside a match and
			// uses the default layout.
			if(MonoSingleton<GameManager>.Instance.Match.GetState().NoneOf(EMatchState.Starting, EMatchState.Running, EMatchState.Paused))
			{
				SetLayout(Layout.Default);
			}
			else
			{
				SetLayout(Layout.Gameplay);
			}
			m_AppVersion.text = GarraRel.BuildInfo.Build.VersionInfo.Version;

			string sVersion = MonoSingleton<DeviceManager>.Instance.ConnectedDevice.GetVersion();
			// A null or empty firmware version shows the localized not-connected text instead.
			m_FirmwareVersion.text = string.IsNullOrEmpty(sVersion) ? ScriptLocalization.Get("CONTENT/VERSION/NotConnectedVersion") : sVersion;

			// The controls are filled before OnAfterShow attaches listeners, so setting slider and
			// toggle values here does not call the handlers.
			InitSettings();

			base.OnBeforeShow();
		}

		protected override void OnAfterShow()
		{
			m_BtnClose.onClick.AddListener(OnBtnClickClose);

			m_BtnEula.onClick.AddListener(OnBtnClickEula);
			m_BtnFAQ.onClick.AddListener(OnBtnClickFAQ);
			m_BtnPrivacy.onClick.AddListener(OnBtnClickPrivacyPolicy);
			m_BtnAssemblyInstructions.onClick.AddListener(OnBtnClickAssemblyInstructions);

			m_BtnLeaveGame.onClick.AddListener(OnBtnClickLeaveGame);
			m_BtnPairNewCar.onClick.AddListener(OnBtnClickPairNewCar);

			// The struct is a field passed by ref, so UpdateVolume updates m_SliderSound.mVolume
			// itself and not a copy.
			m_SliderSound.m_Slider.onValueChanged.AddListener((float value) =>
			{
				UpdateVolume(ConvertSliderValueToVolume(value), ref m_SliderSound);
			});

			m_SliderMusic.m_Slider.onValueChanged.AddListener((float value) =>
			{
				UpdateVolume(ConvertSliderValueToVolume(value), ref m_SliderMusic);
			});

			// The bool is ignored: any user change on a toggle selects that toggle's layout.
			m_ToggleControlJoystick.onUserValueChanged.AddListener((bool value) =>
			{
				OnControlsLayoutChanged(GameplayScreen.EControlsLayout.Joystick);
			});

			m_ToggleControlButtons.onUserValueChanged.AddListener((bool value) =>
			{
				OnControlsLayoutChanged(GameplayScreen.EControlsLayout.Buttons);
			});

			base.OnAfterShow();
		}

		/// <summary>
		/// Example: a slider value of 0.535 gives (0.535 - 0.07) / 0.93 = 0.5; anything at or below
		/// 0.07 is clamped to 0.
		/// </summary>
		private float ConvertSliderValueToVolume(float aValue)
		{
			return Mathf.Max(0, (aValue - SLIDER_MIN_OFFSET) / 0.93f);
		}

		/// <summary>
		/// Inverse of ConvertSliderValueToVolume: volume 0 gives 0.07 and volume 1 gives 1.0, so
		/// saved volumes never place the slider below the offset.
		/// </summary>
		private float ConvertVolumeToSliderValue(float aValue)
		{
			return aValue * 0.93f + SLIDER_MIN_OFFSET;
		}

		/// <summary>
		/// Every listener added in OnAfterShow is removed here, so showing the popup again does not
		/// add a second handler to each control.
		/// </summary>
		protected override void OnBeforeHide()
		{
			m_BtnClose.onClick.RemoveAllListeners();

			m_BtnEula.onClick.RemoveAllListeners();
			m_BtnFAQ.onClick.RemoveAllListeners();
			m_BtnPrivacy.onClick.RemoveAllListeners();
			m_BtnAssemblyInstructions.onClick.RemoveAllListeners();

			m_BtnLeaveGame.onClick.RemoveAllListeners();
			m_BtnPairNewCar.onClick.RemoveAllListeners();

			m_SliderSound.m_Slider.onValueChanged.RemoveAllListeners();
			m_SliderMusic.m_Slider.onValueChanged.RemoveAllListeners();

			m_ToggleControlJoystick.onUserValueChanged.RemoveAllListeners();
			m_ToggleControlButtons.onUserValueChanged.RemoveAllListeners();

			SaveSettings();

			base.OnBeforeHide();
		}

		public void Close()
		{
			ClosePopup();
		}

		private void SetLayout(Layout aLayout)
		{
			m_ContentAnimator.SetInteger("State", (int)aLayout);
		}

		/// <summary>
		/// Loads the saved volumes and controls layout into the UI, and takes the snapshot that
		/// SaveSettings later compares against.
		/// </summary>
		private void InitSettings()
		{
			UserSave saveGame = MonoSingleton<SaveManager>.Instance.SaveGame;

			mUserInfoCache = new SUserInfoCache
			{
				ControlsLayout = saveGame.ControlsLayout
			};

			UpdateVolume(saveGame.VolumeMusic, ref m_SliderMusic);
			UpdateVolume(saveGame.VolumeSound, ref m_SliderSound);

			m_ToggleControlJoystick.isOn = saveGame.ControlsLayout == GameplayScreen.EControlsLayout.Joystick;
			m_ToggleControlButtons.isOn = saveGame.ControlsLayout == GameplayScreen.EControlsLayout.Buttons;
		}

		/// <summary>
		/// Volumes are written only here, when the popup is hidden, while the controls layout is
		/// written as soon as it changes.
		/// </summary>
		private void SaveSettings()
		{
			UserSave save = MonoSingleton<SaveManager>.Instance.SaveGame;

			save.VolumeMusic = m_SliderMusic.mVolume;
			save.VolumeSound = m_SliderSound.mVolume;

			MonoSingleton<SaveManager>.Instance.Save();

			// The event fires only when the layout at hide time differs from the layout read at
			// show time, so switching away and back sends nothing.
			if(mUserInfoCache.ControlsLayout != save.ControlsLayout)
			{
				TDAnalytics.AddEvent(TDEvents.CONTROLS_SELECTED, EventParam.Of(TDEventFields.CONTROLS_ID, save.ControlsLayout.GetName()));
			}
		}

		/// <summary>
		/// Converts a volume to a slider position, syncs the slider, stores the volume and pushes
		/// it to the mixer for each audio type the slider's mask selects.
		/// </summary>
		private void UpdateVolume(float aValue, ref SSlider aSlider)
		{
			float sliderValue = ConvertVolumeToSliderValue(aValue);

			// Setting the value fires onValueChanged and calls this method again. Example:
			// dragging to 0.03 gives volume 0, which maps back to 0.07, so the slider snaps to
			// 0.07; the repeated call then finds a match within 0.001 and stops.
			if(Mathf.Abs(sliderValue - aSlider.m_Slider.value) > 0.001F)
			{
				aSlider.m_Slider.value = sliderValue;
			}

			aSlider.mVolume = aValue;

			for(int i = 0; i < mAvailableAudioTypes.Length; i++)
			{
				if(aSlider.m_Type.HasFlag(mAvailableAudioTypes[i]))
				{
					MonoSingleton<SoundManager>.Instance.SetMixerVolume(mAvailableAudioTypes[i], aSlider.mVolume);
				}
			}
		}

		private void ClosePopup()
		{
			MonoSingleton<ScreenManager>.Instance.Hide(ScreenId);
		}

		private void OnBtnClickClose()
		{
			Close();
		}

		private void OnVibrationToggleChanged(bool aIsOn)
		{
			if(aIsOn)
			{
				HandheldHelper.Vibrate();
			}
		}

		/// <summary>
		/// Writes the layout into the user save at once and broadcasts it, so listeners can react
		/// before the popup closes.
		/// </summary>
		private void OnControlsLayoutChanged(GameplayScreen.EControlsLayout aControlsLayout)
		{
			MonoSingleton<SaveManager>.Instance.GetUserSave().ControlsLayout = aControlsLayout;

			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnControlLayoutChanged, aControlsLayout);
		}

		private void OnBtnClickEula()
		{
			MonoSingleton<ScreenManager>.Instance.ShowWithParameter(EScreen.Popup_Information, Application.platform == RuntimePlatform.IPhonePlayer ? m_EulaIOS : m_EulaAndroid, EScreenHistory.None);
		}

		private void OnBtnClickFAQ()
		{
			MonoSingleton<ScreenManager>.Instance.ShowWithParameter(EScreen.Popup_Information, Application.platform == RuntimePlatform.IPhonePlayer ? m_FaqIOS : m_FaqAndroid, EScreenHistory.None);
		}

		private void OnBtnClickPrivacyPolicy()
		{
			MonoSingleton<ScreenManager>.Instance.ShowWithParameter(EScreen.Popup_Information, Application.platform == RuntimePlatform.IPhonePlayer ? m_PrivacyPolicyIOS : m_PrivacyPolicyAndroid, EScreenHistory.None);
		}

		private void OnBtnClickAssemblyInstructions()
		{
			MonoSingleton<ScreenManager>.Instance.Show(EScreen.Popup_AssemblyInstructions, EScreenHistory.None);
		}

		/// <summary>
		/// The popup returns the int mapped to the pressed button: 0 for Cancel, 1 for Leave.
		/// </summary>
		private void OnBtnClickLeaveGame()
		{
			Dictionary<ECustomPopupButton, object> customButtons = new Dictionary<ECustomPopupButton, object>
			{
				{ECustomPopupButton.Cancel, 0},
				{ECustomPopupButton.Leave, 1}
			};

			PopupHelper.PromptGenericPopup<int>(EScreen.Popup_Generic_QuitMatch, customButtons, "UI/POPUP/QuitMatch/Title", "UI/POPUP/QuitMatch/Desc", (int aResult) =>
			{
				if(aResult == 1)
				{
					MonoSingleton<SoundManager>.Instance.Play(Sound.RL_UI_Basic_Back_ForCalvirel);
					MonoSingleton<GameManager>.Instance.BroadcastLeaveMatch();
				}
			});
		}

		/// <summary>
		/// With a ready device and an existing lobby the user must confirm first; otherwise the
		/// scan results open and the device disconnects at once.
		/// </summary>
		private void OnBtnClickPairNewCar()
		{
			if(MonoSingleton<DeviceManager>.Instance.IsConnectedAndReady && MonoSingleton<GameManager>.Instance.Lobby != null)
			{
				Dictionary<ECustomPopupButton, object> customButtons = new Dictionary<ECustomPopupButton, object>
				{
					{ECustomPopupButton.Cancel, 0},
					{ECustomPopupButton.Continue, 1}
				};

				PopupHelper.PromptGenericPopup<int>(EScreen.Popup_Generic_PairNewCar, customButtons, "UI/POPUP/PairNewCar/Title", "UI/POPUP/PairNewCar/Desc", (int aResult) =>
				{
					if(aResult == 1)
					{
						// The coroutine runs on the GameManager and not on this popup, so it does
						// not depend on this popup's object staying active.
						MonoSingleton<GameManager>.Instance.StartCoroutine(DelayDisconnect(1));
					}
				});
			}
			else
			{
				MonoSingleton<GameManager>.Instance.OpenDeviceScanResults(false);
				MonoSingleton<DeviceManager>.Instance.Disconnect();
			}
		}

		/// <summary>
		/// Opens the scan results and broadcasts leaving the match first, then waits aDelay seconds
		/// before disconnecting the device.
		/// </summary>
		private IEnumerator DelayDisconnect(float aDelay)
		{
			MonoSingleton<GameManager>.Instance.OpenDeviceScanResults(false);
			MonoSingleton<GameManager>.Instance.BroadcastLeaveMatch();

			yield return new WaitForSeconds(aDelay);

			MonoSingleton<DeviceManager>.Instance.Disconnect();
		}
	}
}
