/*
 * Main menu that sends its four buttons to other screens and records each in screen history.
 * Multiplayer and training first pass through EnsureCarReadyToUse, and only those two follow the
 * connection state. Listeners are added on show and all removed on hide, so showing again does not
 * stack them.
 */
using GarraRel.Bluetooth.Device;
using JalmeVia.Bluetooth.Debugging;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

namespace JalmeVia.Screens
{
	public class MainMenuScreen : ConnectionDependentAppScreen
	{
		private const string TAG = "MainMenuScreen";

		[SerializeField]
		private Button m_BtnMultiplayer;

		[SerializeField]
		private Button m_BtnTraining;

		[SerializeField]
		private Button m_BtnProfile;

		[SerializeField]
		private Button m_BtnGarage;

		protected override void Awake()
		{
			m_BtnMultiplayer.ValidateMissingLink();
			m_BtnTraining.ValidateMissingLink();
			m_BtnProfile.ValidateMissingLink();
			m_BtnGarage.ValidateMissingLink();
			base.Awake();
		}


		protected override void OnAfterShow()
		{
			m_BtnMultiplayer.onClick.AddListener(() =>
			{
				EnsureCarReadyToUse(() => ShowScreen(EScreen.Multiplayer));
			});
			m_BtnTraining.onClick.AddListener(() =>
			{
				EnsureCarReadyToUse(() =>
				{
					DeviceMonitor.LogToFile("Action", "Creating an Open Play Game");
					ShowScreen(EScreen.Training);
				});
			});
			m_BtnProfile.onClick.AddListener(() => ShowScreen(EScreen.Profile));
			m_BtnGarage.onClick.AddListener(() => ShowScreen(EScreen.Garage));
			base.OnAfterShow();
		}

		protected override void OnBeforeHide()
		{
			m_BtnMultiplayer.onClick.RemoveAllListeners();
			m_BtnTraining.onClick.RemoveAllListeners();
			m_BtnProfile.onClick.RemoveAllListeners();
			m_BtnGarage.onClick.RemoveAllListeners();
			base.OnBeforeHide();
		}

		protected override void OnConnectionStateChanged(bool aReadyToUse, DeviceInfo aConnectedDevice)
		{
			// Profile and garage stay usable with no car connected.
			m_BtnMultiplayer.interactable = aReadyToUse;
			m_BtnTraining.interactable = aReadyToUse;
		}

		protected override bool OnBack()
		{
			return false;
		}

		private void ShowScreen(EScreen aScreen, object aParameter = null)
		{
			// Every menu target is opened with history registration, passing a null parameter
			// unless one is given.
			MonoSingleton<ScreenManager>.Instance.ShowWithParameter(aScreen, aParameter, EScreenHistory.Register);
		}
	}
}
