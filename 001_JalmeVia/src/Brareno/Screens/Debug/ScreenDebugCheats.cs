/*
 * Debug overlay that builds a list of cheat buttons at startup. The buttons fake car connection
 * state, fill the user's statistics with fixed sample values, raise goal scores through the
 * communication module, play goal cinematics, open the car unit testing screen and reset the save.
 * Start turns a table of labels and actions into buttons or spacers under the vertical layout
 * group, and every button collapses the list after running its action. One button expands or
 * collapses the list, another shows or hides the communication logs panel, and the static
 * ToggleCheats shows or hides the toggle button through the instance stored at the end of Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;
using ToolkitUI.ScreenManagement;
using System;
using GarraRel.Save;
using JalmeVia;
using JalmeVia.GameManagement;
using JalmeVia.Save;
using JalmeVia.Screens;
using JalmeVia.Debugging;
using static JalmeVia.Screens.VideoClipPopup;

namespace Brareno.Screens.Debug
{
    public class ScreenDebugCheats : BaseAppScreen
    {
        /// <summary>
        /// Set at the end of Start; ToggleCheats reaches the screen only through this field, so it
        /// does nothing until Start has finished.
        /// </summary>
        private static ScreenDebugCheats mInstance;

        [SerializeField]
        private bool m_ShowOnStart = true;

        [SerializeField]
        private Button m_BtnToggleMinimize;
        [SerializeField]
        private Button m_BtnToggleComm;
        [SerializeField]
        private VerticalLayoutGroup m_VerticalLayoutGroup;
        [SerializeField]
        private RectTransform m_CommLogsPanel;
        [SerializeField]
        private Button m_BtnCheatPrefab;

        /// <summary>
        /// One row of the cheat list; a label of "-" marks a spacer, and its action is never
        /// invoked.
        /// </summary>
        private struct CheatButton
        {
            public string mText;
            public Action mAction;
        }

        private void Start()
        {
            UnityUtils.ValidateMissingLink(m_BtnToggleMinimize);
            UnityUtils.ValidateMissingLink(m_BtnToggleComm);
            UnityUtils.ValidateMissingLink(m_VerticalLayoutGroup);
            UnityUtils.ValidateMissingLink(m_BtnCheatPrefab);

            // Rows appear under the layout group in array order, because each entry is parented in
            // turn.
            CreateCheatButtons(new[]
            {
                new CheatButton{ mText = "Blue Car Connecting...", mAction =  () => OnEmulateCarConnecting(ECarModel.Octane) },
                new CheatButton{ mText = "Orange Car Connecting...", mAction =  () => OnEmulateCarConnecting(ECarModel.Dominus) },
                new CheatButton{mText = "-" },
                new CheatButton{ mText = "Blue Car Connected", mAction =  () => OnEmulateCarConnected(ECarModel.Octane) },
                new CheatButton{ mText = "Orange Car Connected", mAction =  () => OnEmulateCarConnected(ECarModel.Dominus) },
                new CheatButton{ mText = "Car Disconnected", mAction = OnEmulateCarDisconnected },
                new CheatButton{mText = "-" },
                new CheatButton{ mText = "Score in Goal A", mAction =  () => OnScoreInGoal (EGoal.GoalA) },
                new CheatButton{ mText = "Score in Goal B", mAction =  () => OnScoreInGoal(EGoal.GoalB) },
                new CheatButton{mText = "-" },
                new CheatButton{ mText = "Trigger Goal A Video", mAction =  () => OnTriggerGoalVideo (EGoal.GoalA) },
                new CheatButton{ mText = "Trigger Goal B Video", mAction =  () => OnTriggerGoalVideo (EGoal.GoalB) },
                new CheatButton{mText = "-" },
                new CheatButton{ mText="Skip Goal Connection Check", mAction = () => Cheats.SkipGoalConnectionCheck = true },
                new CheatButton{ mText="Allow solo multiplayer game", mAction = () => Cheats.AllowSoloMultiplayerGame = true },
                new CheatButton{mText = "-" },
                new CheatButton{ mText="Car Unit Testing", mAction = OnCarUnitTestPressed },
                new CheatButton{mText = "-" },
                new CheatButton{ mText="Reset Save Game", mAction = OnResetSaveGame },
            });

            // The list starts collapsed even when m_ShowOnStart is true; only the toggle button
            // follows that setting.
            m_BtnToggleMinimize.gameObject.SetActive(m_ShowOnStart);
            m_VerticalLayoutGroup.gameObject.SetActive(false);

            m_BtnToggleMinimize.onClick.AddListener(OnBtnClickToggleMinimize);
            m_BtnToggleComm.onClick.AddListener(OnBtnClickToggleComm);
            // Assigned after the buttons and listeners exist, so ToggleCheats never acts on a
            // half-built screen.
            mInstance = this;
        }

        private void OnCarUnitTestPressed()
        {
            ScreenManager.Instance.Show(EScreen.CarUnitTesting, EScreenHistory.Register);
        }

        private void CreateCheatButtons(CheatButton[] aCheats)
        {
            foreach (var cheat in aCheats)
            {
                // A spacer is an empty RectTransform sized 20 units tall, which puts a gap between
                // groups of cheats.
                if (cheat.mText == "-")
                {
                    GameObject goSeparator = new GameObject("Separator", typeof(RectTransform));
                    ((RectTransform)goSeparator.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20);
                    goSeparator.transform.SetParent(m_VerticalLayoutGroup.transform);
                }
                else
                {
                    Button btnCheat = Instantiate<Button>(m_BtnCheatPrefab, m_VerticalLayoutGroup.transform);
                    // The label goes to the first Text found in the children of the prefab
                    // instance.
                    btnCheat.GetComponentInChildren<Text>().text = cheat.mText;
                    // Each foreach iteration has its own cheat variable, so every listener runs
                    // its own entry's action and then collapses the list.
                    btnCheat.onClick.AddListener(() =>
                    {
                        cheat.mAction();
                        SetExpanded(false);
                    });
                }
            }
        }

        public static void ToggleCheats()
        {
            if (mInstance == null)
                return;

            // The toggle button's own active state decides the direction: a visible button is
            // hidden and a hidden one is shown.
            bool isShown = mInstance.m_BtnToggleMinimize.gameObject.activeSelf;
            mInstance.m_BtnToggleMinimize.gameObject.SetActive(!isShown);

            // When hiding, the list is collapsed too, so no expanded list is left without its
            // toggle; showing leaves the list collapsed.
            if (isShown)
                mInstance.m_VerticalLayoutGroup.gameObject.SetActive(false);
        }

        private void OnBtnClickToggleMinimize()
        {
            // Opens the list when hidden and hides it when open.
            SetExpanded(!m_VerticalLayoutGroup.gameObject.activeSelf);
        }

        private void OnBtnClickToggleComm()
        {
            m_CommLogsPanel.gameObject.SetActive(!m_CommLogsPanel.gameObject.activeSelf);
        }

        private void SetExpanded(bool aExpanded)
        {
            m_VerticalLayoutGroup.gameObject.SetActive(aExpanded);
        }

        /// <summary>
        /// The connecting and connected cheats both raise Cheats.ConnectedByCheat, and the
        /// disconnected cheat clears it.
        /// </summary>
        private void OnEmulateCarConnecting(ECarModel aCarModel)
        {
            Cheats.ConnectedByCheat = true;
        }

        private void OnEmulateCarConnected(ECarModel aCarModel)
        {
            Cheats.ConnectedByCheat = true;

            // Overwrites the in-memory user statistics with fixed sample values; this method does
            // not call Save.
            StatisticsSave stats = SaveManager.Instance.GetUserSave().Statistics;
            stats.TotalBlueTeamUseCount = 10;
            stats.TotalOrangeTeamUseCount = 6;
            stats.TotalCarOctaneUseCount = 18;
            stats.TotalCarDominusUseCount = 25;
            stats.TotalGoalsScored = 36;
            stats.TotalMatchesPlayed = 18;
            stats.TotalMatchesWon = 12;
            stats.TotalTimePlayed = 8343;

            stats.AddTrainingResult(SOChallengeConfiguration.EChallenge.Challenge1, 60, 3);
        }

        private void OnEmulateCarDisconnected()
        {
            Cheats.ConnectedByCheat = false;
        }

        private void OnScoreInGoal(EGoal aGoal)
        {
            GameInfo gameInfo = GameManager.Instance.CommunicationModule.LastReceivedGameInfo;

            // The new score is one above the last received value for that goal, e.g. a ScoreA of 2
            // overrides Goal A to 3; a goal not matched by the switch sends 0.
            int score = 0;
            switch (aGoal)
            {
                case EGoal.GoalA:
                    score = gameInfo.ScoreA + 1;
                    break;
                case EGoal.GoalB:
                    score = gameInfo.ScoreB + 1;
                    break;
            }

            GameManager.Instance.CommunicationModule.OverrideGoalScore(aGoal, score);
        }

        private void OnTriggerGoalVideo(EGoal aGoal)
        {
            // Goal A plays the orange team's celebration; every other goal plays the blue team's.
            SPopupConfig popupConfig = new SPopupConfig
            {
                Cinematic = aGoal == EGoal.GoalA ? EGameCinematic.OrangeTeamScored : EGameCinematic.BlueTeamScored
            };

            // The chosen cinematic travels to the popup as its parameter.
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Popup_VideoCinematic, popupConfig);
        }
        private void OnResetSaveGame()
        {
            // Reset runs before Save, so the reset state is what gets stored.
            SaveManager.Instance.Reset();
            SaveManager.Instance.Save();
        }
    }
}
