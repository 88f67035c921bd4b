/*
 * Central sound service: it resolves sound names to bank entries and hands each request to the
 * diffuser for the sound's audio type. Init fills a name-to-SoundInfo map from the banks and a
 * snapshot map. It also builds one SoundDiffuser per configured entry, keyed by the type parsed
 * from the main mixer group name. Name-based calls look up the SoundInfo, then the diffuser, and
 * do nothing when either is missing. Update drives the diffusers each frame, and layered groups
 * are kept by name until released.
 */
using System;
using System.Collections.Generic;
using GarraRel;
using GarraRel.Utility.Common;
using UnityEngine;
using UnityEngine.Audio;

namespace ToolkitAudio
{
    /// <summary>
    /// One playable sound from a bank: m_Type selects the diffuser, m_CustomAudioBus replaces the
    /// diffuser's group for one play, and m_PitchVariation sets a random pitch range around 1.
    /// </summary>
    [Serializable]
    public class SoundInfo
    {
        /// <summary>
        /// The lookup key; when two sounds share a name, the first one loaded is kept.
        /// </summary>
        [HideInInspector]
        public string name;

        [Header("Clip")]
        public AudioClip m_Clip;

        [Header("Mixer")]
        public EAudioType m_Type;
        public AudioMixerGroup m_CustomAudioBus;
        public bool m_IsMultiLayered;

        [Header("Config")]
        public float m_Volume;
        public float m_PitchVariation;
        public bool m_IsLooping;
    }

    public class SoundManager : MonoSingleton<SoundManager>
    {
        #region CONSTANT

        private const string TAG = "SoundManager";
        /// <summary>
        /// Attenuation reached at volume 0 by ConvertVolumeToDecibel.
        /// </summary>
        private const float DECIBEL_MIN = -80f;
        #endregion

        #region INSPECTORS Variables
        [Header("Config")]
        [SerializeField]
        private AudioMixer m_Mixer;

        [Header("Banks")]
        [SerializeField]
        private List<SOAudioBank> m_Banks;

        [Header("Diffusers")]
        [SerializeField]
        private List<SSoundDiffuserInfo> m_SoundDiffuserList;

        [Header("Snapshots")]
        [SerializeField]
        private List<SSnapshot> m_SnapshotList;

        #endregion

        #region PRIVATE Variables

        /// <summary>
        /// Layered groups still alive, found by Name; PlayLayered reuses a group whose name is
        /// already here.
        /// </summary>
        private readonly List<LayeredAudioGroup>    mLayeredPlayGroups = new List<LayeredAudioGroup>();

        private Dictionary<string, SoundInfo>       m_SoundDict;
        private Dictionary<string, SSnapshot>       m_SnapshotDict; 
        private List<SoundDiffuser>                 mDiffuser;
        /// <summary>
        /// Keyed by the enum value parsed from each diffuser's main mixer group name, so each type
        /// has one diffuser.
        /// </summary>
        private Dictionary<EAudioType, SoundDiffuser> mDiffuserMap;
        private AudioListener m_CurrentAudioListener;

        #endregion

        /// <summary>
        /// The sound and snapshot maps and the diffusers are read by every public call, so they
        /// must exist before any sound request.
        /// </summary>
        protected override void Init()
        {
            LoadInitialBank();
            LoadSnapshot();
            CreateSoundDiffuser();
        }

        #region LOADERS

        /// <summary>
        /// Sounds from all banks merge into one map; for a duplicate name the entry from the
        /// earliest bank in list order is kept, and null banks are skipped.
        /// </summary>
        private void LoadInitialBank()
        { 
            m_SoundDict = new Dictionary<string, SoundInfo>();

            if (m_Banks == null || m_Banks.Count == 0) { return; }

            foreach (SOAudioBank vBank in m_Banks)
            {
                if (vBank == null) { continue; }

                foreach (SoundInfo vInfo in vBank)
                {
                    if(m_SoundDict.ContainsKey(vInfo.name)==false)
                        m_SoundDict.Add(vInfo.name, vInfo);
                }
            }
        }

        /// <summary>
        /// Snapshots are keyed by the snapshot asset's name; entries without a snapshot are skipped
        /// and duplicate names keep the first.
        /// </summary>
        private void LoadSnapshot()
        {
            m_SnapshotDict = new Dictionary<string, SSnapshot>();

            if (m_SnapshotList == null || m_SnapshotList.Count == 0) { return; }

            foreach (SSnapshot vSnapShot in m_SnapshotList)
            {
                if (vSnapShot == null) { continue; }

                if (vSnapShot.m_Snapshot == null) { continue; }

                string vName = vSnapShot.m_Snapshot.name;
                if (m_SnapshotDict.ContainsKey(vName) == false)
                    m_SnapshotDict.Add(vName, vSnapShot);
            }
        }

        /// <summary>
        /// Each diffuser lives on a child GameObject named after its main mixer group. That name
        /// must parse as an EAudioType, and two entries of the same type make the map's Add throw.
        /// </summary>
        private void CreateSoundDiffuser()
        {
            mDiffuser = new List<SoundDiffuser>();
            mDiffuserMap = new Dictionary<EAudioType, SoundDiffuser>();

            for (int i = 0; i < m_SoundDiffuserList.Count; i++)
            {
                GameObject vDiffuserObject = new GameObject();
                SoundDiffuser vDiffuser = vDiffuserObject.AddComponent<SoundDiffuser>();

                AudioMixerGroup vMainMixerGroup = m_SoundDiffuserList[i].m_MixerGroup;

                vDiffuser.Init(vMainMixerGroup.name, m_SoundDiffuserList[i].m_NbAudioSource, m_SoundDiffuserList[i].m_IsAutoIncrease, m_SoundDiffuserList[i].m_MixerGroup, m_SoundDiffuserList[i].m_SubLayerMixerGroups );
                vDiffuser.transform.SetParent(transform);
                mDiffuser.Add(vDiffuser);
                mDiffuserMap.Add(EnumUtility.Parse<EAudioType>(vMainMixerGroup.name), vDiffuser);
            }
        } 
        #endregion 

        #region SNAPSHOT 

        /// <summary>
        /// Unknown names do nothing. A negative delay takes the entry's own delay, so an entry
        /// delay of 1.5 with aDelay -1 gives a 1.5 s transition.
        /// </summary>
        public void ApplySnapshot(string aSnapshotName, float aDelay = -1f)
        {
            if(m_SnapshotDict.ContainsKey(aSnapshotName))
            {
                SSnapshot vSnapshot = m_SnapshotDict[aSnapshotName];

                if (aDelay < 0f) { aDelay = vSnapshot.m_Delay; }

                ApplySnapshot(vSnapshot.m_Snapshot, aDelay);
            }
        }

        public void ApplySnapshot(AudioMixerSnapshot aSnapshot, float aDelay = -1f)
        {
            // A negative delay means the delay set on the snapshot's entry, found by its name, or none.
            if (aDelay < 0f) { aDelay = m_SnapshotDict.TryGetValue(aSnapshot.name, out SSnapshot vSnapshot) ? vSnapshot.m_Delay : 0f; }
            // TransitionTo blends the mixer toward the snapshot over aDelay seconds.
            aSnapshot.TransitionTo(aDelay);
        }
        #endregion 
       
        #region CONTROLS 

        /// <summary>
        /// SetFloat acts only on parameters the mixer exposes, here the one named MasterVolume, in
        /// decibels.
        /// </summary>
        public void SetMasterVolume(float aVolume)
        {
            float vDecibel = ConvertVolumeToDecibel(aVolume);
            m_Mixer.SetFloat("MasterVolume", vDecibel);
        }

        public void SetMixerVolume(EAudioType aType, float aVolume)
        {
            float vDecibel = ConvertVolumeToDecibel(aVolume);
            // The parameter name is the enum name plus Volume; Music gives MusicVolume, so the
            // mixer must expose one parameter per type.
            m_Mixer.SetFloat(aType + "Volume", vDecibel);
        }

        /// <summary>
        /// Playback uses the volume clamped to 0..1, but aIsUpdateSoundInfo stores the unclamped
        /// value for later plays. Only instances playing now change, fading over aTime seconds when
        /// it is not zero.
        /// </summary>
        public void SetVolume(string aSoundName, float aVolume, bool aIsUpdateSoundInfo = false, float aTime = 0f)
        {
            SoundInfo vSoundInfo = GetSoundInfo( aSoundName);

            if (vSoundInfo !=null)
            {
                var vClampedVolume = Mathf.Clamp(aVolume, 0f, 1f);

                if (aIsUpdateSoundInfo)
                {
                    vSoundInfo.m_Volume = aVolume;
                }

                if (mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
                {
                    vDiffuser.SetVolume(vSoundInfo, vClampedVolume, aTime);
                }
            }
        }

        public void SetPitch(string aSoundName, float aPitch)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                vDiffuser.SetPitch(vSoundInfo, aPitch);
            }
        }
        
        public void Play(string aSoundName)
        {
            PlayInternal(aSoundName, false);
        }

        public LayeredAudioGroup PlayLayered(string aGroupName, string[] aSoundNames, AudioMixerGroup[] aAudioMixerGroups )
        {
            return PlayLayered<LayeredAudioGroup>( aGroupName, aSoundNames, aAudioMixerGroups );
        }

        public LayeredAudioGroup PlayLayered(SOLayeredAudioGroup aLayerSoundGroup)
        {
            return PlayLayered<LayeredAudioGroup>(aLayerSoundGroup);
        }
        
        /// <summary>
        /// Returns null when the name and group counts differ. An existing group of that name is
        /// returned as it is, with no new sound started, and the cast throws if it is not a T.
        /// </summary>
        public T PlayLayered<T>(string aGroupName, string[] aSoundNames, AudioMixerGroup[] aAudioMixerGroups ) where T : LayeredAudioGroup
        {
            if (aSoundNames.Length != aAudioMixerGroups.Length) return null;
            
            var vLayeredAudioGroup = GetLayeredAudioGroup(aGroupName);
            if (vLayeredAudioGroup != null) return (T)vLayeredAudioGroup;
            
            vLayeredAudioGroup = Activator.CreateInstance<T>();
            vLayeredAudioGroup.Name = aGroupName;
            vLayeredAudioGroup.SoundManager = this;

            for (int i = 0; i < aSoundNames.Length; i++)
            {
                // Each sound plays on a sub-layer source. AddSound gets the mixer group at the
                // same index and the SoundInfo, which is null only for an unknown name and is
                // still passed when no source was free.
                vLayeredAudioGroup.AddSound(PlayInternal(aSoundNames[i], true),aAudioMixerGroups[i]);
            }
            
            mLayeredPlayGroups.Add(vLayeredAudioGroup);
            
            return (T)vLayeredAudioGroup;
        }
        
        public T PlayLayered<T>(SOLayeredAudioGroup aLayerSoundGroup) where T : LayeredAudioGroup
        {
            return PlayLayered<T>(aLayerSoundGroup.name, aLayerSoundGroup.SoundNames, aLayerSoundGroup.AudioMixerGroups );
        }

        /// <summary>
        /// The int overload of Random.Range excludes the upper bound, so each index from 0 to
        /// Length-1 can be picked.
        /// </summary>
        public void PlayRandom(params string[] aSoundNames)
        {
            if (aSoundNames.Length == 0) return;

            int vRandom = UnityEngine.Random.Range(0, aSoundNames.Length);
            Play(aSoundNames[vRandom]);
        }

        /// <summary>
        /// Plays on a caller's AudioSource, 3D by default; the diffuser for the sound's type tracks
        /// it until it stops.
        /// </summary>
        public void PlayOn(string aSoundName, AudioSource aAudioSource, bool aIs3D = true)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                vDiffuser.PlayOn(vSoundInfo, aAudioSource, aIs3D);
            }
        }

        public void Stop(string aSoundName)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                vDiffuser.Stop(vSoundInfo);
            }
        }

        /// <summary>
        /// Frees every source of the type, paused ones included.
        /// </summary>
        public void Stop(EAudioType aType)
        {
            if (mDiffuserMap.TryGetValue(aType, out var vDiffuser))
            {
                vDiffuser.Stop();
            }
        }

        public void Pause(string aSoundName)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                vDiffuser.Pause(vSoundInfo);
            }
        }

        /// <summary>
        /// Paused sources stay tracked, so IsPlaying for the type keeps returning true.
        /// </summary>
        public void Pause(EAudioType aType)
        {
            if (mDiffuserMap.TryGetValue(aType, out var vDiffuser))
            {
                vDiffuser.Pause();
            }
        }

        public void Resume(string aSoundName)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                vDiffuser.Resume(vSoundInfo);
            }
        }

        public void Resume(EAudioType aType)
        {
            if (mDiffuserMap.TryGetValue(aType, out var vDiffuser))
            {
                vDiffuser.Resume();
            }
        }

        /// <summary>
        /// False for an unknown name or for a type with no diffuser.
        /// </summary>
        public bool IsPlaying(string aSoundName)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                return vDiffuser.IsPlaying(vSoundInfo);
            }

            return false;
        }

        /// <summary>
        /// True while the type has any tracked source, paused ones included.
        /// </summary>
        public bool IsPlaying(EAudioType aType)
        {
            if (mDiffuserMap.TryGetValue(aType, out var vDiffuser))
            {
                return vDiffuser.IsPlaying();
            }

            return false;
        }

        public LayeredAudioGroup GetLayeredAudioGroup(string aName)
        {
            return mLayeredPlayGroups.Find(aGroup => aGroup.Name == aName);
        }

        /// <summary>
        /// The group is disposed before it is dropped from the list.
        /// </summary>
        public void ReleaseLayeredAudioGroup(string aName)
        {
            var vGroup = GetLayeredAudioGroup(aName);
            if (vGroup != null)
            {
                vGroup.Dispose();
                mLayeredPlayGroups.Remove(vGroup);
            }
        }

        public void ReleaseLayeredAudioGroup(LayeredAudioGroup aGroup)
        {
            if (aGroup != null)
            {
                ReleaseLayeredAudioGroup(aGroup.Name);
            }
        }

        public void AttachAudioListener(GameObject aGameObject)
        {
            if( aGameObject == null ) { return; }

            var vListener = aGameObject.GetComponent<AudioListener>();
            AttachAudioListener(vListener);
        }

        /// <summary>
        /// One listener stays enabled: the previous one is disabled before the new one is turned
        /// on. A null listener leaves the current one unchanged.
        /// </summary>
        public void AttachAudioListener(AudioListener aAudioListener)
        {
            if (aAudioListener != null)
            {
                if (m_CurrentAudioListener != null) m_CurrentAudioListener.enabled = false;
                
                aAudioListener.enabled = true;
                m_CurrentAudioListener = aAudioListener;
            }
        }

        #endregion
        #region UPDATE

        /// <summary>
        /// Runs each diffuser's cleanup of finished sources and its fades once per frame.
        /// </summary>
        private void Update()
        {
            for (int i = 0; i < mDiffuser.Count; i++)
            {
                mDiffuser[i].Update();
            }
        }
        #endregion 

        #region UTILITY FUNCTIONS
        /// <summary>
        /// Returns the SoundInfo even when no source was free or no diffuser handles its type; it
        /// is null only for an unknown name.
        /// </summary>
        SoundInfo PlayInternal(string aSoundName, bool aIsSubLayer)
        {
            SoundInfo vSoundInfo = GetSoundInfo(aSoundName);
            if (vSoundInfo != null && mDiffuserMap.TryGetValue(vSoundInfo.m_Type, out var vDiffuser))
            {
                vDiffuser.Play(vSoundInfo, aIsSubLayer);
            }
            return vSoundInfo;
        }
        
        /// <summary>
        /// Linear in decibels: 1 gives 0 dB, 0.5 gives -40 dB and 0 gives -80 dB, after clamping to
        /// 0..1.
        /// </summary>
        private float ConvertVolumeToDecibel(float aVolume)
        {
            return (1 - Mathf.Clamp(aVolume, 0f, 1f)) * DECIBEL_MIN;
        }

        /// <summary>
        /// Null for an unknown name; every name-based call checks for it.
        /// </summary>
        private SoundInfo GetSoundInfo(string aName)
        {
            m_SoundDict.TryGetValue(aName, out var vInfo);
            return vInfo;
        }
        #endregion

        #region STRUCT 

        /// <summary>
        /// Inspector entry for one diffuser: pool size, whether the pool grows, the main group, and
        /// the groups that each get one sub-layer source.
        /// </summary>
        [Serializable]
        public class SSoundDiffuserInfo
        {
            [HideInInspector]
            public string               m_Name;
            public uint                 m_NbAudioSource;
            public bool                 m_IsAutoIncrease;
            public AudioMixerGroup      m_MixerGroup;
            public AudioMixerGroup[]    m_SubLayerMixerGroups;
        }

        /// <summary>
        /// Inspector entry pairing a mixer snapshot with its default transition time in seconds.
        /// </summary>
        [Serializable]
        public class SSnapshot
        {
            [HideInInspector]
            public string m_Name;
            public AudioMixerSnapshot m_Snapshot;
            public float m_Delay;
        }
        #endregion
    }
}
