/*
 * Runs the main game state's entry. It attaches the audio listener to the UI camera, registers
 * transition events and player statistics, and applies the saved sound volumes. It then starts the
 * menu music, sets the language, and shows the default background. Next it branches on the save's
 * setup flag. A first run hands over to the Setup state. Otherwise it starts scanning for a car
 * and shows the top bar and main menu.
 */
using GarraRel;
using GarraRel.Save;
using I2.Loc;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Statistics;
using ToolkitAudio;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;

namespace JalmeVia
{
    public class GameStateMain : GameState
    {
        #region Private Fields

        private Game mGame;

        #endregion

        #region Public Constructor

        public GameStateMain(Game aGame) : base("Main") { mGame = aGame; }

        #endregion

        #region Protected Methods

        protected override void OnEnter()
        {
            SoundManager.Instance.AttachAudioListener(ScreenManager.Instance.Camera.gameObject);
            Game.Instance.RegisterTransitionEvent();

            RegisterStatistics();

            UserSave userSave = SaveManager.Instance.SaveGame;
            SetVolumes(userSave);

            MainMenuMusicManager.Instance.StartSequence();
            SetLanguage(userSave);

            ScreenManager.Instance.Show(EScreen.DefaultBackground, EScreenHistory.None);

            // The flag is copied before the branch, so the Game holds the saved value whichever
            // path is taken.
            Game.Instance.IsSetupCompleted = userSave.SetupCompleted;
            if (userSave.SetupCompleted == false)
            {
                // This path shows no top bar or main menu; the Setup state shows them once a
                // device connects.
                Game.Instance.SetState(Game.EGameState.Setup);
            }
            else
            {
                GameManager.Instance.ScanForCarToConnect();
                ScreenManager.Instance.Show(EScreen.TopBar, EScreenHistory.None);
                ScreenManager.Instance.Show(EScreen.MainMenu, EScreenHistory.ClearAndRegister);
            }
        }

        #endregion

        #region Private Methods

        void SetVolumes(UserSave aSave)
        {
            SoundManager.Instance.SetMixerVolume(EAudioType.Sfx, aSave.VolumeSound);
            SoundManager.Instance.SetMixerVolume(EAudioType.Music, aSave.VolumeMusic);
        }

        private void SetLanguage(UserSave aUserSave)
        {
            // A saved language code wins. Only when it is null is the system language mapped to a
            // code.
            string code = aUserSave.LanguageCode ?? LocalizationManager.GetLanguageCode(Application.systemLanguage.ToString());

            LocalizationManager.CurrentLanguageCode = code;
        }

        /// <summary>
        /// Each statistic is registered under its own type, so the statistics exist before any
        /// screen reads them.
        /// </summary>
        void RegisterStatistics()
        {
            PlayerStat.Register<TotalTimePlayedStat>(new TotalTimePlayedStat());

            PlayerStat.Register<AverageTrainingScoreStat>(new AverageTrainingScoreStat());
            PlayerStat.Register<BestTrainingScoreStat>(new BestTrainingScoreStat());
            PlayerStat.Register<TotalMatchesPlayedStat>(new TotalMatchesPlayedStat());
            PlayerStat.Register<WinningPercentStat>(new WinningPercentStat());
            PlayerStat.Register<TotalWinsStat>(new TotalWinsStat());
            PlayerStat.Register<MostUsedCarStat>(new MostUsedCarStat());
            PlayerStat.Register<MostPlayedTeamStat>(new MostPlayedTeamStat());
            PlayerStat.Register<TotalGoalsScoredStat>(new TotalGoalsScoredStat());
            PlayerStat.Register<AverageGoalsPerMatchStat>(new AverageGoalsPerMatchStat());
        }

        #endregion
    }
}
