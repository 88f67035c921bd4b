/*
 * Holds lifetime counters as plain properties, plus training results keyed by challenge and time
 * limit. AddTrainingResult folds each finished training game into its key's totals, and the
 * average and best are read back from those totals. WriteBinary stores the eight counters, then a
 * count and one record per training key; ReadBinary rebuilds a new instance from that same
 * sequence.
 */
using System.Collections.Generic;
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;
using JalmeVia.GameManagement;

namespace JalmeVia.Save
{
    /// <summary>
    /// The player's running totals, which the statistics read and the game adds to.
    /// </summary>
    public class StatisticsSave : ISerializable<StatisticsSave>
    {
        #region Properties

        public int TotalGoalsScored { get; set; }
        public int TotalMatchesPlayed { get; set; }
        public int TotalMatchesWon { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public int TotalTimePlayed { get; set; }

        public int TotalBlueTeamUseCount { get; set; }
        public int TotalOrangeTeamUseCount { get; set; }
        public int TotalCarOctaneUseCount { get; set; }
        public int TotalCarDominusUseCount { get; set; }

        #endregion

        #region Training Results

        /// <summary>
        /// Per challenge and time limit: the games played, their goals in all and the best game.
        /// </summary>
        private struct STrainingScores
        {
            public int Games;
            public int Goals;
            public int Best;
        }

        /// <summary>
        /// The time limit is part of the key as a float, so lookups match only the exact value
        /// stored; 60 and 60.5 are separate entries.
        /// </summary>
        private readonly Dictionary<(SOChallengeConfiguration.EChallenge, float), STrainingScores> mTrainingScores = new Dictionary<(SOChallengeConfiguration.EChallenge, float), STrainingScores>();

        public void AddTrainingResult(SOChallengeConfiguration.EChallenge aChallenge, float aTimeLimit, int aGoals)
        {
            // A missing key leaves lScores at its default, all zero, so the first game starts from
            // nothing.
            mTrainingScores.TryGetValue((aChallenge, aTimeLimit), out STrainingScores lScores);
            lScores.Games++;
            lScores.Goals += aGoals;
            // Example: games of 3 then 5 goals give Games 2, Goals 8, Best 5. A first game with 0
            // goals leaves Best at 0.
            if (aGoals > lScores.Best)
                lScores.Best = aGoals;
            // STrainingScores is a struct, so the changes above were made on a copy; this
            // write-back is what stores them.
            mTrainingScores[(aChallenge, aTimeLimit)] = lScores;
        }

        /// <summary>
        /// 0 before any game of that challenge and time limit.
        /// </summary>
        public float GetAverageTrainingScore(SOChallengeConfiguration.EChallenge aChallenge, float aTimeLimit)
        {
            // The average is Goals over Games as a float: 8 goals in 2 games gives 4.
            return mTrainingScores.TryGetValue((aChallenge, aTimeLimit), out STrainingScores lScores) ? (float)lScores.Goals / lScores.Games : 0f;
        }

        public int GetBestTrainingScore(SOChallengeConfiguration.EChallenge aChallenge, float aTimeLimit)
        {
            return mTrainingScores.TryGetValue((aChallenge, aTimeLimit), out STrainingScores lScores) ? lScores.Best : 0;
        }

        #endregion

        #region ISerializable

        public int CurVersion
        {
            get { return 1; }
        }

        public StatisticsSave ReadBinary(BinaryReader aBinReader, int aVersion)
        {
            var lSave = new StatisticsSave
            {
                TotalGoalsScored = aBinReader.ReadInt32(),
                TotalMatchesPlayed = aBinReader.ReadInt32(),
                TotalMatchesWon = aBinReader.ReadInt32(),
                TotalTimePlayed = aBinReader.ReadInt32(),
                TotalBlueTeamUseCount = aBinReader.ReadInt32(),
                TotalOrangeTeamUseCount = aBinReader.ReadInt32(),
                TotalCarOctaneUseCount = aBinReader.ReadInt32(),
                TotalCarDominusUseCount = aBinReader.ReadInt32(),
            };
            // The count read first says how many key and score records follow.
            for (int i = aBinReader.ReadInt32(); i > 0; --i)
            {
                var lKey = ((SOChallengeConfiguration.EChallenge)aBinReader.ReadInt32(), aBinReader.ReadSingle());
                lSave.mTrainingScores[lKey] = new STrainingScores { Games = aBinReader.ReadInt32(), Goals = aBinReader.ReadInt32(), Best = aBinReader.ReadInt32() };
            }
            return lSave;
        }

        /// <summary>
        /// The eight counters come first, in the same order as the object initializer in
        /// ReadBinary.
        /// </summary>
        public void WriteBinary(BinaryWriter aBinWriter)
        {
            aBinWriter.Write(TotalGoalsScored);
            aBinWriter.Write(TotalMatchesPlayed);
            aBinWriter.Write(TotalMatchesWon);
            aBinWriter.Write(TotalTimePlayed);
            aBinWriter.Write(TotalBlueTeamUseCount);
            aBinWriter.Write(TotalOrangeTeamUseCount);
            aBinWriter.Write(TotalCarOctaneUseCount);
            aBinWriter.Write(TotalCarDominusUseCount);
            aBinWriter.Write(mTrainingScores.Count);
            // Records are written in enumeration order, which does not matter because reading puts
            // each record back under its own key.
            foreach (KeyValuePair<(SOChallengeConfiguration.EChallenge, float), STrainingScores> lPair in mTrainingScores)
            {
                aBinWriter.Write((int)lPair.Key.Item1);
                aBinWriter.Write(lPair.Key.Item2);
                aBinWriter.Write(lPair.Value.Games);
                aBinWriter.Write(lPair.Value.Goals);
                aBinWriter.Write(lPair.Value.Best);
            }
        }

        #endregion
    }
}
