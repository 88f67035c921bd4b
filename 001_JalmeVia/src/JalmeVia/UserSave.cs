/*
 * Holds the player's settings together with the statistics and match-history saves, and serializes
 * them as a single binary record. ReadBinary must read the fields in exactly the order WriteBinary
 * writes them. A nullable string is stored as a presence flag followed by the string. An enum is
 * stored as an Int32. Each nested save is preceded by its own version number, so it can be read by
 * its own rules.
 */
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.Save;

namespace JalmeVia
{
    /// <summary>
    /// What the game keeps of the player between runs.
    /// </summary>
    public class UserSave : ISerializable<UserSave>
    {
        #region Properties

        public bool SetupCompleted { get; set; }

        /// <summary>
        /// Null until the player picks a language; the system language is used meanwhile.
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// A fresh save starts both volumes at 1. A read save overwrites them with the stored
        /// values.
        /// </summary>
        public float VolumeSound { get; set; } = 1f;
        public float VolumeMusic { get; set; } = 1f;
        public int AvatarId { get; set; }
        public int CelebrationMoveId { get; set; }
        public EControlSpeed ControlSpeed { get; set; } = EControlSpeed.Normal;
        public Screens.GameplayScreen.EControlsLayout ControlsLayout { get; set; } = Screens.GameplayScreen.EControlsLayout.Joystick;
        public Screens.GarageScreen.SectionTab GarageTab { get; set; } = Screens.GarageScreen.SectionTab.Avatars;

        /// <summary>
        /// The car picked last, which the game connects to by itself when it finds it again.
        /// </summary>
        public string LastCarAddress { get; set; }
        /// <summary>
        /// With private setters, only ReadBinary replaces these, using whatever the nested reader
        /// returns.
        /// </summary>
        public StatisticsSave Statistics { get; private set; } = new StatisticsSave();
        public MatchHistorySave MatchHistory { get; private set; } = new MatchHistorySave();

        #endregion

        #region ISerializable

        public int CurVersion
        {
            get { return 2; }
        }

        /// <summary>
        /// Reads into this save, which the statistics hold, and returns it.
        /// </summary>
        public UserSave ReadBinary(BinaryReader aBinReader, int aVersion)
        {
            // Reading into this instance means the existing Statistics and MatchHistory objects
            // read their own data, instead of new ones being built.
            UserSave lSave = this;
            lSave.SetupCompleted = aBinReader.ReadBoolean();
            // A false flag means no string follows, and the field becomes null.
            lSave.LanguageCode = aBinReader.ReadBoolean() ? aBinReader.ReadString() : null;
            lSave.VolumeSound = aBinReader.ReadSingle();
            lSave.VolumeMusic = aBinReader.ReadSingle();
            lSave.AvatarId = aBinReader.ReadInt32();
            lSave.CelebrationMoveId = aBinReader.ReadInt32();
            lSave.ControlSpeed = (EControlSpeed)aBinReader.ReadInt32();
            lSave.LastCarAddress = aBinReader.ReadBoolean() ? aBinReader.ReadString() : null;
            // Each nested save is read with the version stored just before it, not with aVersion.
            // That lets its layout change independently of this record.
            int lStatisticsVersion = aBinReader.ReadInt32();
            lSave.Statistics = lSave.Statistics.ReadBinary(aBinReader, lStatisticsVersion);
            int lHistoryVersion = aBinReader.ReadInt32();
            lSave.MatchHistory = lSave.MatchHistory.ReadBinary(aBinReader, lHistoryVersion);
            // The controls layout and garage tab come after the nested saves, matching their place
            // in WriteBinary. Moving either one on only one side would misread it and everything
            // after it.
            lSave.ControlsLayout = (Screens.GameplayScreen.EControlsLayout)aBinReader.ReadInt32();
            lSave.GarageTab = (Screens.GarageScreen.SectionTab)aBinReader.ReadInt32();
            return lSave;
        }

        public void WriteBinary(BinaryWriter aBinWriter)
        {
            aBinWriter.Write(SetupCompleted);
            // The flag lets null round-trip. BinaryWriter.Write(string) throws on null, and the
            // reader needs the flag to know whether a string follows.
            aBinWriter.Write(LanguageCode != null);
            if (LanguageCode != null)
                aBinWriter.Write(LanguageCode);
            aBinWriter.Write(VolumeSound);
            aBinWriter.Write(VolumeMusic);
            aBinWriter.Write(AvatarId);
            aBinWriter.Write(CelebrationMoveId);
            aBinWriter.Write((int)ControlSpeed);
            aBinWriter.Write(LastCarAddress != null);
            if (LastCarAddress != null)
                aBinWriter.Write(LastCarAddress);
            // The version is written first and the data after it, because ReadBinary reads that
            // Int32 before calling the nested reader.
            aBinWriter.Write(Statistics.CurVersion);
            Statistics.WriteBinary(aBinWriter);
            aBinWriter.Write(MatchHistory.CurVersion);
            MatchHistory.WriteBinary(aBinWriter);
            aBinWriter.Write((int)ControlsLayout);
            aBinWriter.Write((int)GarageTab);
        }

        #endregion
    }
}
