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
            mUserSave = new UserSave();
            if (File.Exists(FilePath))
            {
                try
                {
                    using (var lReader = new BinaryReader(File.OpenRead(FilePath)))
                    {
                        int lVersion = lReader.ReadInt32();
                        mUserSave = mUserSave.ReadBinary(lReader, lVersion);
                    }
                }
                catch (Exception lException)
                {
                    Debug.LogError(TAG + " - the save could not be read and starts anew: " + lException.Message);
                    mUserSave = new UserSave();
                }
            }
            EventManager.Instance.Dispatch(EGlobalEvent.OnSaveGameLoad);
        }

        public void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var lWriter = new BinaryWriter(File.Create(FilePath)))
            {
                lWriter.Write(mUserSave.CurVersion);
                mUserSave.WriteBinary(lWriter);
            }
            EventManager.Instance.Dispatch(EGlobalEvent.OnSaveGameSave);
        }

        /// <summary>
        /// Back to the defaults; the file changes only at the next Save.
        /// </summary>
        public void Reset()
        {
            mUserSave = new UserSave();
            EventManager.Instance.Dispatch(EGlobalEvent.OnSaveGameReset);
        }
    }
}
