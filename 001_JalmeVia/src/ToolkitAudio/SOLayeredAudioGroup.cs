/*
 * Holds audio assets edited in the Unity inspector. SOAudioBank is a sound list that can be walked
 * with foreach, and it names each entry after its clip whenever the asset is validated. The
 * abstract SOLayeredAudioGroup keeps items made of a clip and a mixer group. After each load it
 * copies their names and groups into two arrays in the same order, so index i in SoundNames and
 * index i in AudioMixerGroups refer to the same item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace ToolkitAudio
{
    [CreateAssetMenu(fileName = "AudioBank_", menuName = "Audio/Bank", order = 0)]
    public class SOAudioBank : ScriptableObject, IEnumerable<SoundInfo>
    {
        private const string TAG = "SOAudioBank";

        [SerializeField]
        private List<SoundInfo> m_Sounds;

        public IEnumerator<SoundInfo> GetEnumerator()
        {
            return this.m_Sounds.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.m_Sounds.GetEnumerator();
        }

        /// <summary>
        /// Unity calls this in the editor when the asset is loaded or changed in the inspector, so
        /// entry names follow their clips; an entry with no clip is named Empty.
        /// </summary>
        private void OnValidate()
        {
            for (int i = 0; i < this.m_Sounds.Count; i++)
            {
                if (this.m_Sounds[i].m_Clip == null)
                {
                    this.m_Sounds[i].name = "Empty";
                }
                else
                {
                    this.m_Sounds[i].name = this.m_Sounds[i].m_Clip.name;
                }
            }
        }
    }

    public abstract class SOLayeredAudioGroup : ScriptableObject, ISerializationCallbackReceiver
    {
        [System.Serializable]
        public class AudioGroupItem
        {
            [HideInInspector]
            public string m_Name;

            public AudioClip m_Clip;
            public AudioMixerGroup m_MixerGroup;
        }

        [SerializeField]
        private AudioGroupItem[] m_AudioItems;

        private string[] mSoundNames;
        private AudioMixerGroup[] mAudioMixerGroups;

        public string[] SoundNames { get { return this.mSoundNames; } }
        public AudioMixerGroup[] AudioMixerGroups { get { return this.mAudioMixerGroups; } }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            //Not Used.
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Both arrays are rebuilt from scratch on each deserialization, so their length
            // matches the current item count.
            this.mSoundNames = new string[this.m_AudioItems.Length];
            this.mAudioMixerGroups = new AudioMixerGroup[this.m_AudioItems.Length];

            for (int i = 0; i < this.m_AudioItems.Length; i++)
            {
                this.mSoundNames[i] = this.m_AudioItems[i].m_Name;
                this.mAudioMixerGroups[i] = this.m_AudioItems[i].m_MixerGroup;
            }
        }
    }
}
