/*
 * Counts the car model that the connected device reports at the end of each game, and reports the
 * model used more often. The counts are kept in the user save.
 */
using GarraRel.Bluetooth.Device;
using JalmeVia.GameManagement.Extensions;
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class MostUsedCarStat : PlayerStat
    {
        private UserSave mUserSave;

        public MostUsedCarStat()
            : base(EStatValueType.CarModel, "CONTENT/PlayerStat/MostUsedCar")
        {
            // EMPTY
        }

        /// <summary>
        /// Returns the car model as its value: Unknown with no car use recorded, Dominus when it
        /// leads, and Octane when it leads or the counts are tied.
        /// </summary>
        public override float GetValue()
        {
            if(mUserSave.Statistics.TotalCarDominusUseCount + mUserSave.Statistics.TotalCarOctaneUseCount == 0)
            {
                return (float)ECarModel.Unknown;
            }
            if(mUserSave.Statistics.TotalCarDominusUseCount > mUserSave.Statistics.TotalCarOctaneUseCount)
            {
                return (float)ECarModel.Dominus;
            }
            return (float)ECarModel.Octane;
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
        }

        /// <summary>
        /// Unlike the team, goal and win stats, this counts every ended game, finished or not, in
        /// any mode.
        /// </summary>
        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // The model comes from whichever device is connected when the game ends.
            ECarModel carModel = DeviceManager.Instance.ConnectedDevice.GetCarModel();

            // Models other than Dominus and Octane, including Unknown, add nothing to the counts.
            switch (carModel)
            {
                case ECarModel.Dominus:
                    mUserSave.Statistics.TotalCarDominusUseCount++;
                    break;
                case ECarModel.Octane:
                    mUserSave.Statistics.TotalCarOctaneUseCount++;
                    break;
            }
        }
    }
}
