using System;
using System.IO;
using JalmeVia;
using ToolkitEvent;
using UnityEngine;

namespace GarraRel.Save
{
    /// <summary>
    /// Keeps the player's save, one live UserSave that screens and statistics change in place, and
    /// writes it to a file in the data folder: its format version, then its binary fields.
    /// </summary>
    public class SaveManager : MonoSingleton<SaveManager>
    {
        private const string TAG = "SaveManager";
        private const string FILE_NAME = "UserSave.sav";

        private UserSave mUserSave;

        public UserSave SaveGame
        {
            get { return mUserSave; }
        }

        public static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
        }

        protected override void Init()
        {
            mUserSave = new UserSave();
        }

        public UserSave GetUserSave()
        {
            return mUserSave;
        }

        /// <summary>
        /// Without a file, or with one that cannot be read, the save starts from its defaults.
        /// </summary>
        public void Load()
        {
            try
            {
                Read(File.Exists(FilePath) ? File.OpenRead(FilePath) : Defaults());
            }
            catch (Exception lException)
            {
                Debug.LogError(TAG + " - the save could not be read and starts anew: " + lException.Message);
                Read(Defaults());
            }
            EventManager.Instance.Dispatch(EGlobalEvent.OnSaveGameLoad);
        }

        public void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var lWriter = new BinaryWriter(File.Create(FilePath)))
            {
                Write(lWriter, mUserSave);
            }
            EventManager.Instance.Dispatch(EGlobalEvent.OnSaveGameSave);
        }

        /// <summary>
        /// Back to the defaults; the file changes only at the next Save.
        /// </summary>
        public void Reset()
        {
            Read(Defaults());
            EventManager.Instance.Dispatch(EGlobalEvent.OnSaveGameReset);
        }

        private static void Write(BinaryWriter aWriter, UserSave aSave)
        {
            aWriter.Write(aSave.CurVersion);
            aSave.WriteBinary(aWriter);
        }

        /// <summary>
        /// The live save reads what the stream holds in place, so every holder of it sees the
        /// change.
        /// </summary>
        private void Read(Stream aStream)
        {
            using (var lReader = new BinaryReader(aStream))
            {
                mUserSave.ReadBinary(lReader, lReader.ReadInt32());
            }
        }

        /// <summary>
        /// What a new save's file holds.
        /// </summary>
        private static Stream Defaults()
        {
            var lStream = new MemoryStream();
            Write(new BinaryWriter(lStream), new UserSave());
            lStream.Position = 0;
            return lStream;
        }
    }
}
