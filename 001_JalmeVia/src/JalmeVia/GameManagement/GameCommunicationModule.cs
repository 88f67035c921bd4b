using JalmeVia.Bluetooth.Notifications;
using ToolkitEvent;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// The game as the car last reported it.
    /// </summary>
    public class GameInfo
    {
        public int ScoreA;
        public int ScoreB;
        public EMatchState State;

        /// <summary>
        /// The configuration flags of the game the car is in (see GetConfigFlags).
        /// </summary>
        public byte GameConfigurationByte;
    }

    /// <summary>
    /// What the car last said of the game and of its configuration.
    /// </summary>
    public class GameCommunicationModule
    {
        public GameInfo LastReceivedGameInfo { get; private set; } = new GameInfo();
        public SGameConfiguration LastReceivedGameConfiguration { get; internal set; } = new SGameConfiguration();

        /// <summary>
        /// Takes in the car's game info; a changed score is a goal (or an edit) of that goal.
        /// </summary>
        internal void Read(GameInfoNotification_Packet9 aPacket)
        {
            LastReceivedGameInfo.State = aPacket.State;
            LastReceivedGameInfo.GameConfigurationByte = aPacket.GameConfigurationByte;
            OverrideGoalScore(EGoal.GoalA, aPacket.GoalsA);
            OverrideGoalScore(EGoal.GoalB, aPacket.GoalsB);
        }

        /// <summary>
        /// Sets a goal's score, as the car reports it or the cheats set it. During a match a change
        /// updates the match and raises OnGoalScored, saying whether the local team scored.
        /// </summary>
        public void OverrideGoalScore(EGoal aGoal, int aScore)
        {
            int lPrevious = aGoal == EGoal.GoalA ? LastReceivedGameInfo.ScoreA : LastReceivedGameInfo.ScoreB;
            if (aGoal == EGoal.GoalA)
                LastReceivedGameInfo.ScoreA = aScore;
            else
                LastReceivedGameInfo.ScoreB = aScore;
            Match lMatch = GameManager.Instance.Match;
            if (aScore == lPrevious || lMatch.GetState() == EMatchState.None)
                return;
            lMatch.UpdateFromGameInfo();
            EventManager.Instance.Dispatch(EGlobalEvent.OnGoalScored, aGoal, aScore, GameManager.Instance.LocalPlayer.GetTeamScoringGoal() == aGoal);
        }

        /// <summary>
        /// A new match starts from no goal.
        /// </summary>
        internal void ResetScores()
        {
            LastReceivedGameInfo.ScoreA = 0;
            LastReceivedGameInfo.ScoreB = 0;
        }
    }
}
