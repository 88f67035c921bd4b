/*
 * Base for player statistics, plus a static registry that holds at most one instance per stat
 * type. Register adds a stat and calls its Initialize, where subclasses fetch the user save and
 * subscribe to game events. GetValue reports the stat as a float, and ValueType says how to read
 * that float. UpdateValues runs every registered stat's UpdateValue hook, which does nothing
 * unless overridden.
 */
using System;
using System.Collections.Generic;

namespace JalmeVia.GameManagement.Statistics
{
    public abstract class PlayerStat
    {
        /// <summary>
        /// Says how the float from GetValue should be read: a plain number, a time, a score, or an
        /// enum value for a car model or team.
        /// </summary>
        public enum EStatValueType
        {
            Number = 0,
            Time,
            Score,
            CarModel,
            Team,
        }

        /// <summary>
        /// Registered stats in registration order. This returns the registry list itself, not a
        /// copy.
        /// </summary>
        public static IList<PlayerStat> Statistics
        {
            get
            {
                return mRegisteredStats;
            }
        }

        private static readonly List<PlayerStat> mRegisteredStats = new List<PlayerStat>();

        /// <summary>
        /// T comes from the argument's static type, and Get&lt;T&gt; also matches subclasses. So a
        /// second TotalWinsStat is ignored and never initialized. A stat registered through a base
        /// type is skipped once any stat of that type is present.
        /// </summary>
        public static void Register<T>(T aStat) where T : PlayerStat
        {
            if (Get<T>() == null)
            {
                mRegisteredStats.Add(aStat);
                aStat.Initialize();
            }
        }

        public static T Get<T>() where T : PlayerStat
        {
            int count = mRegisteredStats.Count;
            for (int i = 0; i < count; ++i)
            {
                if (mRegisteredStats[i] is T)
                {
                    // The first match in registration order wins, and null is returned when none
                    // matches.
                    return (T)mRegisteredStats[i];
                }
            }
            return null;
        }

        public static void UpdateValues()
        {
            int count = mRegisteredStats.Count;
            for (int i = 0; i < count; ++i)
            {
                mRegisteredStats[i].UpdateValue();
            }
        }

        public abstract float GetValue();
        public virtual void UpdateValue() { }

        protected abstract void Initialize();

        private readonly EStatValueType mStatValueType;
        private readonly string mNameLocId;
        private readonly bool mVisibleInProfileStats;
        private readonly string mDefaultName;

        public EStatValueType ValueType
        {
            get
            {
                return mStatValueType;
            }
        }

        public string NameLocId
        {
            get
            {
                return mNameLocId;
            }
        }

        public string DefaultName
        {
            get
            {
                return mDefaultName;
            }
        }

        public bool VisibleInProfileStats
        {
            get
            {
                return mVisibleInProfileStats;
            }
        }

        /// <summary>
        /// Stats are visible in the profile stats unless told otherwise, and the default name stays
        /// null unless one is given.
        /// </summary>
        protected PlayerStat(EStatValueType aStatValueType, string aNameLocId, bool aVisibleInProfileStats = true, string aDefaultName = null)
        {
            this.mStatValueType = aStatValueType;
            this.mNameLocId = aNameLocId;
            this.mVisibleInProfileStats = aVisibleInProfileStats;
            this.mDefaultName = aDefaultName;
        }
    }
}
