/*
 * Shows a preview of a training challenge: a car image, a title and a description taken from the
 * challenge config passed when the popup opens. The close button's listener is added after show
 * and removed before hide.
 */
using GarraRel.Bluetooth.Device;
using GarraRel.Screens;
using I2.Loc;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using TMPro;
using ToolkitUI;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

namespace JalmeVia.Screens
{
	public class TrainingPreviewPopup : BasePopup
	{
		[Header("Default")]
		[SerializeField] private Button m_BtnClose;

		[SerializeField] private Image m_Image;

		[SerializeField] private TMP_Text m_TitleTxt;
		[SerializeField] private TMP_Text m_DescTxt;

		#region UNITY_EDITOR

		private void Awake()
		{
			m_BtnClose.ValidateMissingLink();
		}

		#endregion

		/// <summary>
		/// Only a SChallengeConfig parameter fills the popup; any other parameter leaves the image
		/// and texts as they were.
		/// </summary>
		protected override void OnInit(object aParameter)
		{
			if(aParameter is SOChallengeConfiguration.SChallengeConfig)
			{
				SOChallengeConfiguration.SChallengeConfig config = (SOChallengeConfiguration.SChallengeConfig)aParameter;

				// The Dominus model gets the orange-car image, and every other model gets the blue
				// one.
				if(MonoSingleton<DeviceManager>.Instance.ConnectedDevice.GetCarModel() == ECarModel.Dominus)
				{
					m_Image.sprite = config.imageOrangeCar;
				}
				else
				{
					m_Image.sprite = config.imageBlueCar;
				}

				m_TitleTxt.text = ScriptLocalization.Get(config.nameLocId);
				m_DescTxt.text = ScriptLocalization.Get(config.descLocId);
			}
		}

		protected override void OnAfterShow()
		{
			m_BtnClose.onClick.AddListener(OnBtnClickClose);
			base.OnAfterShow();
		}

		protected override void OnBeforeHide()
		{
			m_BtnClose.onClick.RemoveAllListeners();
			base.OnBeforeHide();
		}

		private void ClosePopup()
		{
			MonoSingleton<ScreenManager>.Instance.Hide(ScreenId);
		}

		private void OnBtnClickClose()
		{
			ClosePopup();
		}
	}
}
