/*
 * Shows the outcome of a finished training game and offers a retry or a return to the main menu.
 * OnInit keeps the TrainingResult it is given, picks the objective text from the game's training
 * mode and fades the menu music back in. OnBeforeShow then writes the goals scored and the saved
 * best score for the challenge and time limit. Button handlers exist only between OnAfterShow and
 * OnBeforeHide, and both buttons tear down the match and the lobby.
 */
using System;
using Core;
using GarraRel.Save;
using JalmeVia.Bluetooth.Debugging;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Statistics;
using ToolkitAudio;
using ToolkitUI.ScreenManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

namespace JalmeVia.Screens {
	public class TrainingResultScreen : BaseAppScreen {
		/// <summary>
		/// Indexed by the position of the game's mode in TrainingModes, so entry order must follow
		/// the order GetValues returns; a mode whose position is beyond the last entry throws when
		/// the screen is initialised.
		/// </summary>
		private static readonly string[] GAME_MODES_LOCID = {
			"CONTENT/CHALLENGE/Options/ModeNone",
			"CONTENT/CHALLENGE/Options/ModeMostGoals"
		};

		private static readonly ETrainingMode[] TrainingModes = GarraRel.Utility.Common.EnumUtility.GetValues<ETrainingMode>();

		[Header("Scoring")]
		[SerializeField]
		private TextMeshProUGUI m_TxtChallengeObjective;

		[SerializeField]
		private TextMeshProUGUI m_TxtCurrentScore;

		[SerializeField]
		private TextMeshProUGUI m_TxtHighScore;

		[Header("Buttons")]
		[SerializeField]
		private Button m_BtnRetry;

		[SerializeField]
		private Button m_BtnQuit;

		private TrainingResult mGameResult;

		protected override void Awake() {
			m_BtnRetry.ValidateMissingLink();
			m_BtnQuit.ValidateMissingLink();

			base.Awake();
		}

		#region BaseScreen

		protected override void OnInit(object aParameter) {
			// Any other parameter leaves mGameResult and the objective text unchanged, yet
			// OnBeforeShow reads mGameResult, so a TrainingResult must have been passed at some
			// initialisation.
			if ( aParameter is TrainingResult ) {
				this.mGameResult = (TrainingResult)aParameter;
				// For example, a mode that is the second value returned by GetValues gives index 1
				// and the ModeMostGoals key.
				string descId = GAME_MODES_LOCID[Array.IndexOf(TrainingModes, this.mGameResult.GameConfiguration.mTrainingConfiguration.mTrainingMode)];
				this.m_TxtChallengeObjective.text = I2.Loc.ScriptLocalization.Get(descId);
			}

			MonoSingleton<MainMenuMusicManager>.Instance.ToggleSequence("MusicOn", 2f);
		}

		protected override void OnBeforeShow() {
			this.m_TxtCurrentScore.text = this.mGameResult.Goals.ToString();
			// The challenge id comes from TrainingScoreStatListener, which TrainingScreen sets
			// before the game; together with the configured time it selects which saved best score
			// is shown.
			this.m_TxtHighScore.text = SaveManager.Instance.GetUserSave().Statistics
				.GetBestTrainingScore(TrainingScoreStatListener.Default.CurrentChallengeId, this.mGameResult.GameConfiguration.mTrainingConfiguration.mTrainingTime).ToString();

			base.OnBeforeShow();
		}

		protected override void OnAfterShow() {
			// Handlers are added on each show and removed on each hide, so showing the screen
			// again does not stack them.
			this.m_BtnRetry.onClick.AddListener(this.OnBtnClickRetry);
			this.m_BtnQuit.onClick.AddListener(this.OnBtnClickQuit);

			base.OnAfterShow();
		}

		protected override void OnBeforeHide() {
			this.m_BtnRetry.onClick.RemoveListener(this.OnBtnClickRetry);
			this.m_BtnQuit.onClick.RemoveListener(this.OnBtnClickQuit);

			base.OnBeforeHide();
		}

		/// <summary>
		/// The back key is kept, so the finished match is not shown again.
		/// </summary>
		protected override bool OnApplicationBack() {
			return true;
		}

		#endregion

		#region ButtonEvents

		private void OnBtnClickRetry() {
			DeviceMonitor.LogToFile("Action", "Retrying Training Game", DebugLogger.ELogLevel.Info);
			// The configuration is copied out of the lobby before the match is destroyed and the
			// lobby is left, so the training screen reopens with the same settings.
			ScreenManager.Instance.PopHistoryUntil(EScreen.Training);
			ScreenManager.Instance.ShowWithParameter(EScreen.Training, new SGameConfiguration(GameManager.Instance.Lobby.Configuration));
			GameManager.Instance.DestroyMatch();
			GameManager.Instance.BroadcastLeaveLobby();
		}

		private void OnBtnClickQuit() {
			DeviceMonitor.LogToFile("Action", "Leaving Game from End Screen", DebugLogger.ELogLevel.Info);
			// Quitting leaves the lobby before destroying the match, the reverse of the retry
			// order, and then clears history back to the main menu.
			GameManager.Instance.BroadcastLeaveLobby();
			GameManager.Instance.DestroyMatch();
			ScreenManager.Instance.PopHistoryUntil(EScreen.MainMenu);
			ScreenManager.Instance.Show(EScreen.MainMenu);
		}

		#endregion
	}
}
