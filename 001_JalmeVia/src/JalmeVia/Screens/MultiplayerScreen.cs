/*
 * Lets the user create or join a multiplayer lobby once the connected device is ready. Create and
 * Join go through EnsureCarReadyToUse, then PreLobbyCreation. PreLobbyCreation records the action,
 * locks the buttons and shows a waiting popup. A coroutine then polls the GameManager's lobby
 * warnings until a creation warning appears or the timeout runs out. The warnings decide which
 * popup is shown and whether to leave the lobby and unlock the buttons. With none, the coroutine
 * completes lobby creation and opens the Lobby screen with the lobby. If the app resumes after an
 * action has been recorded, OnApplicationPause cancels the pending request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarraRel.Screens;
using JalmeVia.Bluetooth.Debugging;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using Utility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    public class MultiplayerScreen : ConnectionDependentAppScreen
    {
        #region Exposed Fields
        [SerializeField]
        private Button m_BtnCreateGame;
        [SerializeField]
        private Button m_BtnJoinGame;
        [SerializeField]
        private Button m_BtnGameHistory;
        [SerializeField]
        private SOGameplayConfiguration m_GameplayConfiguration;
        #endregion

        #region Private Enum
        /// <summary>
        /// None means no create or join request has been started; PreLobbyCreation sets the other
        /// values.
        /// </summary>
        private enum LobbyActionType
        {
            None,
            Create,
            Join,
        }
        #endregion
        #region Private Fields
        private LobbyActionType mLobbyActionType;
        #endregion

        #region Native Methods
        protected override void Awake()
        {
            // Check Links
            UnityUtils.ValidateMissingLink(m_BtnCreateGame);
            UnityUtils.ValidateMissingLink(m_BtnJoinGame);
            UnityUtils.ValidateMissingLink(m_BtnGameHistory);

            base.Awake();
        }
        /// <summary>
        /// On resume after a create or join has started, the wait coroutine and its popups are
        /// dropped and the lobby is left. Back and History are unlocked here, while Create and Join
        /// are left to RefreshDeviceConnectionState.
        /// </summary>
        private void OnApplicationPause(bool aIsPaused)
        {
            if (!aIsPaused && mLobbyActionType != LobbyActionType.None)
            {
                StopAllCoroutines();
                PopupHelper.CloseAllGenericPopups();
                // Try Leaving the Lobby if it exists
                MonoSingleton<GameManager>.Instance.BroadcastLeaveLobby(false);

                m_BtnBack.interactable = true;
                m_BtnGameHistory.interactable = true;
                RefreshDeviceConnectionState();
            }
        }
        #endregion

        #region Overrides
        protected override void OnAfterShow()
        {
            m_BtnCreateGame.onClick.AddListener(OnBtnClickCreate);
            m_BtnJoinGame.onClick.AddListener(OnBtnClickJoin);
            m_BtnGameHistory.onClick.AddListener(OnBtnClickHistory);
            base.OnAfterShow();
        }
        protected override void OnBeforeHide()
        {
            m_BtnCreateGame.onClick.RemoveAllListeners();
            m_BtnJoinGame.onClick.RemoveAllListeners();
            m_BtnGameHistory.onClick.RemoveAllListeners();
            base.OnBeforeHide();
        }
        /// <summary>
        /// Create and Join follow the device's ready state; other buttons are not touched here.
        /// </summary>
        protected override void OnConnectionStateChanged(bool aReadyToUse, GarraRel.Bluetooth.Device.DeviceInfo aConnectedDevice)
        {
            m_BtnCreateGame.interactable = aReadyToUse;
            m_BtnJoinGame.interactable = aReadyToUse;
        }
        #endregion

        #region Callbacks
        private void OnBtnClickCreate()
        {
            EnsureCarReadyToUse(CreateMultiplayerGame);
        }
        private void OnBtnClickJoin()
        {
            EnsureCarReadyToUse(JoinMultiplayerGame);
        }
        private void OnBtnClickHistory()
        {
            MonoSingleton<ToolkitUI.ScreenManagement.ScreenManager>.Instance.Show(EScreen.GameHistory, EScreenHistory.Register);
        }
        #endregion

        #region Methods
        private void CreateMultiplayerGame()
        {
            DeviceMonitor.LogToFile("Action", "Creating a Mutliplayer Game");
            PreLobbyCreation(LobbyActionType.Create);
            // The lobby returned by BroadcastCreateLobby is handed to the wait coroutine with the
            // configured maximum response time in seconds.
            StartCoroutine(WaitForLobbyCreationResponse(MonoSingleton<GameManager>.Instance.BroadcastCreateLobby(EGameMode.Multiplayer), m_GameplayConfiguration.NetworkConfig.m_MaximumLobbyResponseTime, LobbyActionType.Create));
        }
        private void JoinMultiplayerGame()
        {
            DeviceMonitor.LogToFile("Action", "Joining a Mutliplayer Game");
            PreLobbyCreation(LobbyActionType.Join);
            StartCoroutine(WaitForLobbyCreationResponse(MonoSingleton<GameManager>.Instance.BroadcastJoinLobby(EPlayerCharacteristicsCompat.All), m_GameplayConfiguration.NetworkConfig.m_MaximumLobbyResponseTime, LobbyActionType.Join));
        }
        /// <summary>
        /// Records the action and locks all four buttons until the wait coroutine or a resume
        /// unlocks them. The title and description keys depend on the action.
        /// </summary>
        private void PreLobbyCreation(LobbyActionType aActionType)
        {
            mLobbyActionType = aActionType;
            m_BtnBack.interactable = false;
            m_BtnCreateGame.interactable = false;
            m_BtnJoinGame.interactable = false;
            m_BtnGameHistory.interactable = false;
            switch (aActionType)
            {
                case LobbyActionType.Create:
                    PopupHelper.PromptGenericWaitingPopup(EScreen.Popup_Generic_Waiting_GameCreationWaiter, "UI/POPUP/GameCreationWaiter/Title", "UI/POPUP/GameCreationWaiter/Desc");
                    break;
                case LobbyActionType.Join:
                    PopupHelper.PromptGenericWaitingPopup(EScreen.Popup_Generic_Waiting_GameCreationWaiter, "UI/POPUP/GameJoinWaiter/Title", "UI/POPUP/GameJoinWaiter/Desc");
                    break;
            }
        }
        #endregion
        #region Coroutines
        /// <summary>
        /// Polls every 0.5 s, deducting the time before waiting. With aTimeout 2 the budget goes
        /// 1.5, 1.0 and 0.5 with a wait each time, then reaches 0 and breaks, so the coroutine
        /// waits 1.5 s in total.
        /// </summary>
        private IEnumerator WaitForLobbyCreationResponse(Lobby aLobby, float aTimeout, LobbyActionType aLobbyActionType)
        {
            ELobbyWarning lobbyWarning = MonoSingleton<GameManager>.Instance.LobbyWarnings;
            // Wait for Lobby Creation Response
            while (!lobbyWarning.AnyOfLobbyCreationWarning())
            {
                aTimeout -= 0.5f;
                if (aTimeout <= 0)
                {
                    break; // Timeout!
                }
                yield return new WaitForSeconds(0.5f);
                lobbyWarning = MonoSingleton<GameManager>.Instance.LobbyWarnings;
            }
            // Emulating a lobby creation refused because we're training right now
            if (aLobby.Configuration.IsTraining())
            {
                // A training configuration replaces any warnings collected so far with
                // NoGameCreated; the next line still ORs in the current warnings.
                lobbyWarning = ELobbyWarning.NoGameCreated;
            }
            // Take last updated warnings in case of timeout
            lobbyWarning |= MonoSingleton<GameManager>.Instance.LobbyWarnings;
            // Check for No Game (we joined, but no create game is present)
            if (aLobbyActionType == LobbyActionType.Join && !lobbyWarning.AnyOfLobbyCreationWarning() && MonoSingleton<GameManager>.Instance.CommunicationModule.LastReceivedGameInfo.GameConfigurationByte == 0b1)
            {
                // A join with no creation warning counts as NoGameCreated when the last received
                // GameConfigurationByte equals 0b1.
                lobbyWarning |= ELobbyWarning.NoGameCreated;
            }
            // Close Creation Waiter
            PopupHelper.CloseAllGenericPopups();
            // Start next screen or display warnings
            bool shouldLeave = true;
            {
                // Only one popup is shown, checked in this order: AlreadyHaveHost, then
                // NoGameCreated, then RoomFull.
                if (lobbyWarning.HasFlag(ELobbyWarning.AlreadyHaveHost))
                {
                    // The popup depends on the last received game info. A byte of 0b1 or a
                    // non-multiplayer configuration gives an OK-only notice. A multiplayer
                    // configuration offers to join.
                    if (MonoSingleton<GameManager>.Instance.CommunicationModule.LastReceivedGameInfo.GameConfigurationByte == 0b1)
                    {
                        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GameAlreadyCreated, EPopupButtons.OkOnly, "UI/POPUP/AnyGameAlreadyCreated/Title", "UI/POPUP/AnyGameAlreadyCreated/Desc");
                    }
                    else if (MonoSingleton<GameManager>.Instance.CommunicationModule.LastReceivedGameConfiguration.IsMultiplayer())
                    {
                        // Join is mapped to 0b1 and Cancel to 0b0; only an Ok result starts a new
                        // join, with its own wait coroutine.
                        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GameAlreadyCreated, new Dictionary<ECustomPopupButton, object>()
                        {
                            { ECustomPopupButton.Join, 0b1 },
                            { ECustomPopupButton.Cancel, 0b0 },
                        }, "UI/POPUP/GameAlreadyCreated/Title", "UI/POPUP/GameAlreadyCreated/Desc", (aResult) => {
                            if (aResult == EPopupResult.Ok)
                            {
                                JoinMultiplayerGame();
                            }
                        });
                    }
                    else
                    {
                        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GameAlreadyCreated, EPopupButtons.OkOnly, "UI/POPUP/AnyGameAlreadyCreated/Title", "UI/POPUP/AnyGameAlreadyCreated/Desc");
                    }
                }
                else if (lobbyWarning.HasFlag(ELobbyWarning.NoGameCreated))
                {
                    // Offers to create a game instead; an Ok result runs CreateMultiplayerGame
                    // from the start.
                    PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_NoMultiplayerGame, new Dictionary<ECustomPopupButton, object>()
                    {
                        { ECustomPopupButton.Create, 0b1 },
                        { ECustomPopupButton.Cancel, 0b0 },
                    }, "UI/POPUP/NoMultiplayerGame/Title", "UI/POPUP/NoMultiplayerGame/Desc", (aResult) => {
                        if (aResult == EPopupResult.Ok)
                        {
                            CreateMultiplayerGame();
                        }
                    });
                }
                else if (lobbyWarning.HasFlag(ELobbyWarning.RoomFull))
                {
                    PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_RoomFull, EPopupButtons.OkOnly, "UI/POPUP/RoomFull/Title", "UI/POPUP/RoomFull/Desc");
                }
                else
                {
                    // No blocking warning, so the lobby is kept and the flow moves on to the Lobby
                    // screen.
                    shouldLeave = false;
                }
            }
            // Cancel lobby creation
            if (shouldLeave)
            {
                // Every warning case unlocks the buttons and leaves the lobby before any retry
                // from the popup starts.
                m_BtnBack.interactable = true;
                m_BtnCreateGame.interactable = true;
                m_BtnJoinGame.interactable = true;
                m_BtnGameHistory.interactable = true;
                MonoSingleton<GameManager>.Instance.BroadcastLeaveLobby();
                yield break;
            }
            // Creation is completed before the Lobby screen opens; the screen receives the lobby
            // and is registered in history.
            MonoSingleton<GameManager>.Instance.CompleteLobbyCreation(aLobby.Configuration);
            // Go to next screen
            LobbyScreen.SScreenConfig screenConfig = new LobbyScreen.SScreenConfig()
            {
                mLobby = aLobby,
            };
            MonoSingleton<ToolkitUI.ScreenManagement.ScreenManager>.Instance.ShowWithParameter(EScreen.Lobby, screenConfig, EScreenHistory.Register);
        }
        #endregion
    }
}
