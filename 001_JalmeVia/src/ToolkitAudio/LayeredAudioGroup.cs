/*
 * Plays, pauses, resumes and stops a set of sounds as one unit by forwarding each call, sound by
 * sound, to the owning SoundManager under that sound's name. Sounds are added in pairs with a
 * mixer group, so the two lists grow in step and an index means the same sound in both. Name and
 * SoundManager are set from inside the assembly, and SoundManager must be set before any playback
 * call on a non-empty group.
 */
using System.Collections.Generic;
using UnityEngine.Audio;

namespace ToolkitAudio
{
    public class LayeredAudioGroup
    {
        private const string TAG = "LayeredAudioGroup";

        public string Name { get; internal set; }
        public SoundManager SoundManager { get; internal set; }

        /// <summary>
        /// Kept in add order; a position in this list is the index that the int overload of
        /// SetVolume takes.
        /// </summary>
        protected readonly List<SoundInfo> mSoundInfoList = new List<SoundInfo>();
        protected readonly List<AudioMixerGroup> mAudioMixerGroupList = new List<AudioMixerGroup>();

        internal void AddSound(SoundInfo aSoundInfo, AudioMixerGroup aAudioMixerGroup)
        {
            this.mSoundInfoList.Add(aSoundInfo);
            this.mAudioMixerGroupList.Add(aAudioMixerGroup);
        }

        internal void Dispose()
        {
            // Stops the sounds before the list is emptied, because Stop can only reach sounds that
            // are still in the list.
            this.Stop();
            this.mSoundInfoList.Clear();
        }

        public void Stop()
        {
            for (int i = 0; i < this.mSoundInfoList.Count; i++)
            {
                this.SoundManager.Stop(this.mSoundInfoList[i].name);
            }
        }

        public void Pause()
        {
            for (int i = 0; i < this.mSoundInfoList.Count; i++)
            {
                this.SoundManager.Pause(this.mSoundInfoList[i].name);
            }
        }

        public void Play()
        {
            for (int i = 0; i < this.mSoundInfoList.Count; i++)
            {
                this.SoundManager.Play(this.mSoundInfoList[i].name);
            }
        }
        public void Resume()
        {
            for (int i = 0; i < this.mSoundInfoList.Count; i++)
            {
                this.SoundManager.Resume(this.mSoundInfoList[i].name);
            }
        }

        public void SetVolume(int aIndex, float aVolume, float aTime = 0)
        {
            // An out-of-range index is ignored rather than thrown; with three sounds, index 3 or
            // -1 does nothing.
            if (aIndex < 0 || aIndex >= this.mSoundInfoList.Count)
            {
                return;
            }

            this.SoundManager.SetVolume(this.mSoundInfoList[aIndex].name, aVolume, false, aTime);
        }

        public void SetVolume(string aSoundName, float aVolume, float aDelay = 0)
        {
            // Finds the first sound with that name, and the delay value is passed on as the fade
            // time of the index overload.
            int index = this.GetSoundIndex(aSoundName);
            if (index == -1)
            {
                return;
            }

            this.SetVolume(index, aVolume, aDelay);
        }

        private int GetSoundIndex(string aSoundName)
        {
            for (int i = 0; i < this.mSoundInfoList.Count; i++)
            {
                if (this.mSoundInfoList[i].name == aSoundName)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
