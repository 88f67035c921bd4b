/*
 * Pools AudioSource components on one GameObject and hands them out to play sounds. Init builds a
 * main pool plus one sub-layer source per layered mixer group. Play takes a source from the
 * matching queue, and PlayInternal configures it and records it in the playing list and in a
 * clip-to-sources map. Per-sound controls find their sources through that map. Update returns
 * finished sources to their queue and advances volume fades.
 */
using System;
using System.Collections.Generic;
using GarraRel.Utility.Common;
using GarraRel.Utility.Extensions;
using UnityEngine;
using UnityEngine.Audio;

namespace ToolkitAudio
{
    public class SoundDiffuser : MonoBehaviour
    {
        /// <summary>
        /// One volume fade in progress: mTime runs from 0 to 1 as the fraction of mTimeToLerp
        /// seconds elapsed, and volume is lerped from mInitialVolume to mTargetVolume.
        /// </summary>
        class PlayingSoundSettings
        {
            public AudioSource mAudioSource;
            public float mTargetVolume;
            public float mTime;
            public float mTimeToLerp;
            public float mInitialVolume;
        }
        
        private const string TAG = "SoundDiffuser";

        /// <summary>
        /// Main-pool size made by Init; sources added later by auto-increase do not change it.
        /// </summary>
        private uint                    mNbAudioSource;
        private bool                    mIsAutoIncrease;
        private AudioMixerGroup         mMixerGroup;
        private AudioMixerGroup[]       mLayeredMixerGroups;
        private Queue<AudioSource>      mAvailableAudioSource;
        private Queue<AudioSource>      mAvailableSubLayerAudioSources;
        /// <summary>
        /// Sources handed out and not yet freed, from both pools and from PlayOn; Update and Stop
        /// walk this list.
        /// </summary>
        private List<AudioSource>       mPlayingAudioSource;
        /// <summary>
        /// Sources paused through Pause; Update keeps them even though their isPlaying is false.
        /// </summary>
        private readonly HashSet<AudioSource> mPausedAudioSources = new HashSet<AudioSource>();

        /// <summary>
        /// Each sub-layer source with the mixer group it was made for, so it goes back to its own
        /// pool and group whatever clip or bus it played.
        /// </summary>
        private readonly Dictionary<AudioSource, AudioMixerGroup> mSubLayerMixerGroups = new Dictionary<AudioSource, AudioMixerGroup>();

        /// <summary>
        /// Each clip with the sources now playing it, so per-sound calls reach every instance of
        /// that clip; an entry is removed once its list empties.
        /// </summary>
        private readonly Dictionary<AudioClip, List<AudioSource>> mUsedAudioSourceMap = new Dictionary<AudioClip, List<AudioSource>>();

        private readonly List<PlayingSoundSettings> mPlayingSoundSettings = new List<PlayingSoundSettings>();

        /// <summary>
        /// The collections are built here so they exist before Init fills the pools.
        /// </summary>
        private void Awake()
        {
            mPlayingAudioSource = new List<AudioSource>();
            mAvailableAudioSource = new Queue<AudioSource>();
            mAvailableSubLayerAudioSources = new Queue<AudioSource>();
        }
          
        #region INIT 

        /// <summary>
        /// Must run before Play, since the pools start empty: it names the GameObject and builds
        /// both pools from these settings.
        /// </summary>
        public void Init(string aName, uint aNbAudioSource, bool aIsAutoIncrease, AudioMixerGroup aMixerGroup, AudioMixerGroup[] aLayeredMixerGroups)
        { 
            gameObject.name         = aName;
            mNbAudioSource          = aNbAudioSource;
            mIsAutoIncrease         = aIsAutoIncrease;
            mMixerGroup             = aMixerGroup;
            mLayeredMixerGroups     = aLayeredMixerGroups;

            CreateAudioSourcePool();
        }

        /// <summary>
        /// For example, 4 sources and 2 layered groups give 6 components: 4 queued for normal play
        /// and 1 sub-layer source per group.
        /// </summary>
        private void CreateAudioSourcePool()
        {
            for (int i = 0; i < mNbAudioSource; i++)
            {
                CreateAudioSource(mMixerGroup);
            }

            for (int i = 0; i < mLayeredMixerGroups.Length; i++)
            {
                CreateAudioSource(mLayeredMixerGroups[i], true);
            }
        }

        /// <summary>
        /// Each source is a component on this GameObject, which FreeAudioSource checks before
        /// re-queuing. playOnAwake is off, so a source sounds only when PlayInternal starts it, and
        /// a null group leaves the default output.
        /// </summary>
        private void CreateAudioSource(AudioMixerGroup aMixerGroup, bool aIsSubLayer = false)
        {
            AudioSource vAudioSource = gameObject.AddComponent<AudioSource>();
            vAudioSource.playOnAwake = false;
            if (aMixerGroup)
            {
                vAudioSource.outputAudioMixerGroup = aMixerGroup;
            }

            if (aIsSubLayer)
            {
                mAvailableSubLayerAudioSources.Enqueue(vAudioSource);
                mSubLayerMixerGroups[vAudioSource] = aMixerGroup;
            }
            else
                mAvailableAudioSource.Enqueue(vAudioSource);
        }
        #endregion

        #region FREE_METHOD

        /// <summary>
        /// Undoes PlayInternal: it drops the source from the clip map and playing list, stops it,
        /// and returns a pooled source to its queue.
        /// </summary>
        private void FreeAudioSource(AudioSource aSource)
        {
            // A freed source keeps no pause and no fade for the next sound it plays.
            mPausedAudioSources.Remove(aSource);
            mPlayingSoundSettings.RemoveAll(aSettings => aSettings.mAudioSource == aSource);
            // Unity's overloaded equality treats a destroyed component as null as well; its clip
            // is unknown then, so every clip list is searched for it.
            if (aSource == null)
            {
                // we shouldn't encounter that case in theory, but if we do, because of some crash or others circonstances
                // we still want to free the source.
                UnregisterAudioSource(aSource);
                mPlayingAudioSource.Remove(aSource);
                return;
            }

            AudioClip vClip = aSource.clip;
            UnregisterClip(vClip, aSource);
            mPlayingAudioSource.Remove(aSource);
            aSource.Stop();

            // Sources passed in through PlayOn belong to other objects, so they are stopped and
            // unregistered but never join a pool.
            if (aSource.gameObject == gameObject)
            {
                // Each source returns to the pool it came from, routed again to its own group,
                // since PlayInternal may have routed it to a custom bus.
                if (mSubLayerMixerGroups.TryGetValue(aSource, out AudioMixerGroup vSubLayerMixerGroup))
                {
                    aSource.outputAudioMixerGroup = vSubLayerMixerGroup;
                    mAvailableSubLayerAudioSources.Enqueue(aSource);
                }
                else
                {
                    aSource.outputAudioMixerGroup = mMixerGroup;
                    mAvailableAudioSource.Enqueue(aSource);
                }
                aSource.clip = null;
            }
        }
        #endregion

        #region CONTROLS 

        /// <summary>
        /// Only the main pool grows: when it is empty and auto-increase is on, one new source is
        /// made. An empty sub-layer queue, or a full main pool without growth, returns null and
        /// nothing plays.
        /// </summary>
        public AudioSource Play(SoundInfo aSoundInfo, bool aIsSubLayer = false)
        {
            Queue<AudioSource> vAvailableAudioSource = aIsSubLayer ? mAvailableSubLayerAudioSources : mAvailableAudioSource;

            if(!aIsSubLayer && vAvailableAudioSource.Count == 0)
            {
                if (mIsAutoIncrease)
                {
                    CreateAudioSource(mMixerGroup);
                }
            }

            if (vAvailableAudioSource.Count > 0)
            {
                AudioSource vSource = vAvailableAudioSource.Dequeue();
                PlayInternal(aSoundInfo, vSource);

                return vSource;
            }

            return null;
        }

        /// <summary>
        /// The caller's source is tracked like a pooled one until it stops; spatialBlend 1 is fully
        /// 3D and 0 fully 2D.
        /// </summary>
        public void PlayOn(SoundInfo aSoundInfo, AudioSource aAudioSource, bool aIs3D)
        {
            PlayInternal(aSoundInfo, aAudioSource);
            aAudioSource.spatialBlend = aIs3D ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Walks backwards because FreeAudioSource removes each entry from the list being walked.
        /// </summary>
        public void Stop()
        {
            for (int i = mPlayingAudioSource.Count - 1; i >= 0; i--)
            {
                FreeAudioSource(mPlayingAudioSource[i]);
            }
        }

        public void Stop(SoundInfo aSoundInfo)
        {
            var vAudioSources = GetAudioSources(aSoundInfo.m_Clip);
            // GetRange copies the list first, since FreeAudioSource removes from that very list
            // and may drop it from the map.
            vAudioSources?.GetRange(0, vAudioSources.Count).ForEach(FreeAudioSource);
        }

        /// <summary>
        /// Each paused source is recorded so Update does not free it while it is silent.
        /// </summary>
        public void Pause() 
        {
            for (int i = 0; i < mPlayingAudioSource.Count; i++)
            {
                mPlayingAudioSource[i].Pause();
                mPausedAudioSources.Add(mPlayingAudioSource[i]);
            }
        }

        public void Pause(SoundInfo aSoundInfo)
        {
            var vAudioSources = GetAudioSources(aSoundInfo.m_Clip);
            vAudioSources?.ForEach(aSource => { aSource.Pause(); mPausedAudioSources.Add(aSource); });
        }

        /// <summary>
        /// Removing the marks lets Update free any source that finishes after resuming.
        /// </summary>
        public void Resume()
        {
            for (int i = 0; i < mPlayingAudioSource.Count; i++)
            {
                mPlayingAudioSource[i].UnPause();
                mPausedAudioSources.Remove(mPlayingAudioSource[i]);
            }
        }

        public void Resume(SoundInfo aSoundInfo)
        {
            var vAudioSources = GetAudioSources(aSoundInfo.m_Clip);
            vAudioSources?.ForEach(aSource => { aSource.UnPause(); mPausedAudioSources.Remove(aSource); });
        }

        public void SetVolume(SoundInfo aSoundInfo, float aVolume, float aTime = 0f)
        {
            var vAudioSources = GetAudioSources(aSoundInfo.m_Clip);
            vAudioSources?.ForEach(aSource => SetVolume(aSource, aVolume, aTime));
        }

        /// <summary>
        /// A custom bus stays on the source until FreeAudioSource routes it back to its own group.
        /// For pitch, a variation of 0.1 gives a random pitch from 0.9 to 1.1, and a variation of 0
        /// or less gives exactly 1.
        /// </summary>
        private void PlayInternal(SoundInfo aSoundInfo, AudioSource aSource)
        {
            aSource.clip = aSoundInfo.m_Clip;
            aSource.loop = aSoundInfo.m_IsLooping;
            aSource.volume = aSoundInfo.m_Volume;

            if (aSoundInfo.m_CustomAudioBus != null)
            {
                aSource.outputAudioMixerGroup = aSoundInfo.m_CustomAudioBus;
            }

            if (aSoundInfo.m_PitchVariation > 0)
            {
                float min = 1 - aSoundInfo.m_PitchVariation;
                float max = 1 + aSoundInfo.m_PitchVariation;

                float randomPitchValue = UnityEngine.Random.Range(min, max);
                aSource.pitch = randomPitchValue;
            }
            else
            {
                aSource.pitch = 1;
            }

            mPlayingAudioSource.Add(aSource);
            RegisterClip(aSoundInfo.m_Clip, aSource);
            aSource.Play();
        }

        /// <summary>
        /// Zero time sets the volume at once; any other time starts or restarts a fade. An existing
        /// entry for the source is reused, so this method keeps at most one fade entry per source.
        /// </summary>
        private void SetVolume(AudioSource aAudioSource, float aVolume, float aTime = 0f)
        {
            if (aTime == 0f)
            {
                aAudioSource.volume = aVolume;
                return;
            }

            PlayingSoundSettings vPlayingSoundSettings = null;
            for (int i = 0; i < mPlayingSoundSettings.Count; i++)
            {
                if (mPlayingSoundSettings[i].mAudioSource == aAudioSource)
                {
                    vPlayingSoundSettings = mPlayingSoundSettings[i];
                    break;
                }
            }

            if (vPlayingSoundSettings == null)
            {
                vPlayingSoundSettings = new PlayingSoundSettings
                {
                    mAudioSource = aAudioSource
                };

                mPlayingSoundSettings.Add(vPlayingSoundSettings);
            }

            // The fade restarts from the present volume, so a call made mid-fade carries on from
            // the level reached.
            vPlayingSoundSettings.mInitialVolume = aAudioSource.volume;
            vPlayingSoundSettings.mTargetVolume = aVolume;
            vPlayingSoundSettings.mTime = 0f;
            vPlayingSoundSettings.mTimeToLerp = aTime;
        }

        public void SetPitch(SoundInfo aSoundInfo, float aPitch)
        {
            var vAudioSources = GetAudioSources(aSoundInfo.m_Clip);
            vAudioSources?.ForEach(aSource => aSource.pitch = aPitch);
        }

        /// <summary>
        /// True if any instance of the clip is audible; Unity reports a paused source as not
        /// playing.
        /// </summary>
        public bool IsPlaying(SoundInfo aSoundInfo)
        {
            var vAudioSources = GetAudioSources(aSoundInfo.m_Clip);
            return vAudioSources != null && vAudioSources.Any(aSource => aSource.isPlaying);
        }

        /// <summary>
        /// Counts tracked sources, paused ones included, so a paused diffuser still reports that it
        /// is playing.
        /// </summary>
        public bool IsPlaying()
        {
            return mPlayingAudioSource.Count > 0;
        }

        public void Update()
        {
            // Walks backwards because freeing a source removes it from this list. A paused source
            // is kept for its resume.
            for (int i = mPlayingAudioSource.Count - 1; i >= 0; i--)
            {
                // A destroyed source also compares equal to null here and is freed.
                if (mPlayingAudioSource[i] == null || (!mPlayingAudioSource[i].isPlaying && !mPausedAudioSources.Contains(mPlayingAudioSource[i])))
                {
                    FreeAudioSource(mPlayingAudioSource[i]);
                }
            }

            // For example, a 2 s fade at 0.02 s per frame adds 0.01 per frame and ends after 100
            // frames; Mathf.Lerp clamps the fraction to 1, so the last step lands on the target
            // volume.
            for (int i = mPlayingSoundSettings.Count - 1; i >= 0; i--)
            {
                PlayingSoundSettings vSound = mPlayingSoundSettings[i];
                vSound.mTime += Time.deltaTime / vSound.mTimeToLerp;
                vSound.mAudioSource.volume = Mathf.Lerp(vSound.mInitialVolume, vSound.mTargetVolume, vSound.mTime);

                if (vSound.mTime >= 1f)
                {
                    mPlayingSoundSettings.RemoveAt(i);
                }
            }
        }
        #endregion

        #region UTILS FUNCTIONS

        /// <summary>
        /// Lists are created per clip on first use; a source is added once per play.
        /// </summary>
        private void RegisterClip(AudioClip aClip, AudioSource aAudioSource)
        {
            if (!mUsedAudioSourceMap.TryGetValue(aClip, out var vAudioSources))
            {
                vAudioSources = new List<AudioSource>();
                mUsedAudioSourceMap.Add(aClip, vAudioSources);
            }

            vAudioSources.Add(aAudioSource);
        }

        /// <summary>
        /// The clip's entry is dropped once no source plays it, so GetAudioSources then returns
        /// null for it.
        /// </summary>
        private void UnregisterClip(AudioClip aClip, AudioSource aAudioSource)
        {
            if (mUsedAudioSourceMap.TryGetValue(aClip, out var vAudioSources))
            {
                vAudioSources?.Remove(aAudioSource);
            }

            if (vAudioSources == null || vAudioSources.Count == 0)
            {
                mUsedAudioSourceMap.Remove(aClip);
            }
        }

        /// <summary>
        /// Handles sources whose clip is unknown: it searches each clip list and stops at the first
        /// one that this removal empties.
        /// </summary>
        private void UnregisterAudioSource(AudioSource aAudioSource)
        {
            AudioClip vClipToRemove = null;

            foreach (KeyValuePair<AudioClip, List<AudioSource>> vPair in mUsedAudioSourceMap)
            {
                var vUsedAudioSources = vPair.Value;
                if (vUsedAudioSources.Remove(aAudioSource) && vUsedAudioSources.Count == 0)
                {
                    vClipToRemove = vPair.Key;
                    break;
                }
            }

            if (vClipToRemove != null)
            {
                mUsedAudioSourceMap.Remove(vClipToRemove);
            }
        }

        /// <summary>
        /// Returns null for a clip no source is playing; every caller guards with a
        /// null-conditional call or a null check.
        /// </summary>
        private List<AudioSource> GetAudioSources(AudioClip aClip)
        {
            mUsedAudioSourceMap.TryGetValue(aClip, out var vAudioSources);
            return vAudioSources;
        }
        #endregion
    }
}
