/*
 * Adds the real time between each game start and the following game end to the saved total of
 * seconds played, and reports that total.
 */
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class TotalTimePlayedStat : PlayerStat
    {
        private UserSave mUserSave;
        private float mGameStartRealTime;

        public TotalTimePlayedStat() : base(EStatValueType.Time, "CONTENT/PlayerStat/TotalTimePlayed")
        {
            // EMPTY
        }

        public override float GetValue()
        {
            return mUserSave.Statistics.TotalTimePlayed;
        }

        public override void UpdateValue()
        {
            mUserSave.Statistics.TotalTimePlayed = (int)GetValue();
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            EventManager.Instance.AddListener(EGlobalEvent.OnGameStarted, OnGameStarted);
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
        }

        private void OnGameStarted()
        {
            // realtimeSinceStartup is not affected by Time.timeScale, so slowed or paused play
            // still counts at wall-clock rate.
            mGameStartRealTime = Time.realtimeSinceStartup;
        }

        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // This counts every ended game, whatever its mode or whether it finished. Each game's
            // time is cut to whole seconds, so 95.8 s adds 95.
            mUserSave.Statistics.TotalTimePlayed += (int)(Time.realtimeSinceStartup - mGameStartRealTime);
        }
    }
}
