using System.IO;
using Allalor.Igloo.SaveGame.Serialization;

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

        #region ISerializable

        public int CurVersion
        {
            get { return 1; }
        }

        public StatisticsSave ReadBinary(BinaryReader aBinReader, int aVersion)
        {
            return new StatisticsSave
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
        }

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
        }

        #endregion
    }
}
