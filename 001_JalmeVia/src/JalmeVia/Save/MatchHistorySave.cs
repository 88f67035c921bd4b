using System.Collections.Generic;
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;
using JalmeVia.GameManagement;

namespace JalmeVia.Save
{
    /// <summary>
    /// The multiplayer matches played, newest first.
    /// </summary>
    public class MatchHistorySave : ISerializable<MatchHistorySave>
    {
        private readonly List<MatchResult> mResults = new List<MatchResult>();

        public void AddMatchResult(MatchResult aResult)
        {
            mResults.Insert(0, aResult);
        }

        /// <summary>
        /// The newest results, at most aMaxCount of them.
        /// </summary>
        public IList<MatchResult> GetMatchResults(int aMaxCount)
        {
            return mResults.GetRange(0, System.Math.Min(aMaxCount, mResults.Count));
        }

        public int CurVersion
        {
            get { return 1; }
        }

        public MatchHistorySave ReadBinary(BinaryReader aBinReader, int aVersion)
        {
            var lHistory = new MatchHistorySave();
            for (int i = aBinReader.ReadInt32(); i > 0; --i)
                lHistory.mResults.Add(new MatchResult { PlayerScore = aBinReader.ReadInt32(), PlayerTeam = (ETeam)aBinReader.ReadInt32(), WinnerTeam = (ETeam)aBinReader.ReadInt32(), BlueScore = aBinReader.ReadInt32(), OrangeScore = aBinReader.ReadInt32(), IsWinner = aBinReader.ReadBoolean() });
            return lHistory;
        }

        public void WriteBinary(BinaryWriter aBinWriter)
        {
            aBinWriter.Write(mResults.Count);
            foreach (MatchResult lResult in mResults)
            {
                aBinWriter.Write(lResult.PlayerScore);
                aBinWriter.Write((int)lResult.PlayerTeam);
                aBinWriter.Write((int)lResult.WinnerTeam);
                aBinWriter.Write(lResult.BlueScore);
                aBinWriter.Write(lResult.OrangeScore);
                aBinWriter.Write(lResult.IsWinner);
            }
        }
    }
}
