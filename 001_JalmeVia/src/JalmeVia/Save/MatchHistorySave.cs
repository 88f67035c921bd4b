/*
 * Keeps match results in a list in the order they were added. WriteBinary writes a count followed
 * by six fields per match, and ReadBinary builds a new history from that same layout.
 * GetMatchResults serves the tail of the list, so the newest matches come back while keeping
 * oldest-first order.
 */
using System.Collections.Generic;
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;
using JalmeVia.GameManagement;

namespace JalmeVia.Save
{
    /// <summary>
    /// The multiplayer matches played, oldest first.
    /// </summary>
    public class MatchHistorySave : ISerializable<MatchHistorySave>
    {
        private readonly List<MatchResult> mResults = new List<MatchResult>();

        public void AddMatchResult(MatchResult aResult)
        {
            mResults.Add(aResult);
        }

        /// <summary>
        /// The newest results, at most aMaxCount of them, oldest first.
        /// </summary>
        public IList<MatchResult> GetMatchResults(int aMaxCount)
        {
            int lCount = System.Math.Min(aMaxCount, mResults.Count);
            // The start index is Count minus lCount: with 10 results and aMaxCount 3 this returns
            // indices 7 to 9. A negative aMaxCount makes GetRange throw.
            return mResults.GetRange(mResults.Count - lCount, lCount);
        }

        public int CurVersion
        {
            get { return 2; }
        }

        /// <summary>
        /// Returns a new instance rather than filling this one. Fields are read in exactly the
        /// order WriteBinary writes them, so the two must change together.
        /// </summary>
        public MatchHistorySave ReadBinary(BinaryReader aBinReader, int aVersion)
        {
            var lHistory = new MatchHistorySave();
            for (int i = aBinReader.ReadInt32(); i > 0; --i)
            {
                lHistory.mResults.Add(new MatchResult
                {
                    PlayerScore = aBinReader.ReadInt32(), PlayerTeam = (ETeam)aBinReader.ReadInt32(), IsWinner = aBinReader.ReadBoolean(),
                    WinnerTeam = (ETeam)aBinReader.ReadInt32(), BlueScore = aBinReader.ReadInt32(), OrangeScore = aBinReader.ReadInt32(),
                });
            }
            return lHistory;
        }

        public void WriteBinary(BinaryWriter aBinWriter)
        {
            aBinWriter.Write(mResults.Count);
            foreach (MatchResult lResult in mResults)
            {
                aBinWriter.Write(lResult.PlayerScore);
                aBinWriter.Write((int)lResult.PlayerTeam);
                aBinWriter.Write(lResult.IsWinner);
                aBinWriter.Write((int)lResult.WinnerTeam);
                aBinWriter.Write(lResult.BlueScore);
                aBinWriter.Write(lResult.OrangeScore);
            }
        }
    }
}
