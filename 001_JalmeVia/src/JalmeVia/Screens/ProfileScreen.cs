using System;
using System.Linq;
using I2.Loc;
using JalmeVia.GameManagement.Statistics;
using JalmeVia.ProfileManagement;
using TMPro;
using UnityEngine;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The player's avatar and the statistics shown in the profile, one line each.
    /// </summary>
    public class ProfileScreen : BaseAppScreen
    {
        [SerializeField]
        private TextMeshProUGUI m_TxtAvatar;

        [SerializeField]
        private TextMeshProUGUI m_TxtStats;

        protected override void OnBeforeShow()
        {
            base.OnBeforeShow();
            m_TxtAvatar.text = ProfileManager.Instance.GetAvatarIconConfig(ProfileManager.Instance.AvatarId).m_Name;
            PlayerStat.UpdateValues();
            m_TxtStats.text = string.Join("\n", PlayerStat.Statistics.Where(s => s.VisibleInProfileStats)
                .Select(s => ScriptLocalization.Get(s.NameLocId) + ": " + Format(s)));
        }

        /// <summary>
        /// A time reads as hours and minutes or minutes and seconds; a car or a team by its name.
        /// </summary>
        private static string Format(PlayerStat aStat)
        {
            float lValue = aStat.GetValue();
            switch (aStat.ValueType)
            {
                case PlayerStat.EStatValueType.Time:
                    return LocUtils.GetRemainingTime((long)(lValue * 1000));
                case PlayerStat.EStatValueType.CarModel:
                    return ((ECarModel)(int)lValue).ToString();
                case PlayerStat.EStatValueType.Team:
                    return ((ETeam)(int)lValue).ToString();
                default:
                    return lValue.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
