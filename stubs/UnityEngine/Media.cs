// Stand-in for Unity's animation, audio and video: state only, nothing is played on a device. Not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; }
        public int intParameter { get; set; }
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; internal set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator aAnimator, AnimatorStateInfo aStateInfo, int aLayerIndex) { }
        public virtual void OnStateExit(Animator aAnimator, AnimatorStateInfo aStateInfo, int aLayerIndex) { }
    }

    /// <summary>
    /// Keeps its parameters; the host declares which parameters the controller has.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField]
        List<string> m_Parameters = new List<string>();

        readonly Dictionary<int, int> mIntegers = new Dictionary<int, int>();
        readonly HashSet<int> mTriggers = new HashSet<int>();

        /// <summary>
        /// Stand-in only: the parameters of the controller.
        /// </summary>
        public List<string> Parameters
        {
            get { return m_Parameters; }
        }

        public int parameterCount
        {
            get { return m_Parameters.Count; }
        }

        public AnimatorControllerParameter GetParameter(int aIndex)
        {
            return new AnimatorControllerParameter { name = m_Parameters[aIndex] };
        }

        /// <summary>
        /// Deterministic, so a state's shortNameHash matches the hash of its name.
        /// </summary>
        public static int StringToHash(string aName)
        {
            unchecked
            {
                uint lHash = 2166136261;
                foreach (char c in aName ?? "")
                    lHash = (lHash ^ c) * 16777619;
                return (int)lHash;
            }
        }

        /// <summary>
        /// Stand-in only: the integers set, by name, which a host shows in place of the states they lead to.
        /// </summary>
        public readonly SortedDictionary<string, int> Integers = new SortedDictionary<string, int>();

        /// <summary>
        /// Stand-in only: the behaviours on the controller's states, each told of every state entered.
        /// </summary>
        public List<StateMachineBehaviour> Behaviours
        {
            get { return m_Behaviours; }
        }

        [SerializeField]
        List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();

        public void SetInteger(string aName, int aValue) { mIntegers[StringToHash(aName)] = aValue; Integers[aName] = aValue; }

        public void Play(string aStateName)
        {
            foreach (StateMachineBehaviour lBehaviour in Behaviours)
                lBehaviour.OnStateEnter(this, new AnimatorStateInfo { shortNameHash = StringToHash(aStateName) }, 0);
        }
        public void SetTrigger(int aId) { mTriggers.Add(aId); }
    }

    /// <summary>
    /// A blank placeholder clip with a length.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string aName, int aLengthSamples, int aChannels, int aFrequency, bool aStream)
        {
            return new AudioClip { name = aName, length = (float)aLengthSamples / aFrequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// Plays for the clip's length in game time (for ever when looping).
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        float mStartTime;
        float mPausedAt = -1f;
        bool mPlaying;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get
            {
                if (!mPlaying || mPausedAt >= 0f || clip == null)
                    return false;
                return loop || Time.time - mStartTime < clip.length;
            }
        }

        public void Play()
        {
            mPlaying = true;
            mPausedAt = -1f;
            mStartTime = Time.time;
        }

        public void Stop()
        {
            mPlaying = false;
            mPausedAt = -1f;
        }

        public void Pause()
        {
            if (mPlaying && mPausedAt < 0f)
                mPausedAt = Time.time;
        }

        public void UnPause()
        {
            if (mPausedAt < 0f)
                return;
            mStartTime += Time.time - mPausedAt;
            mPausedAt = -1f;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        public void TransitionTo(float aTimeToReach)
        {
            if (audioMixer != null)
                audioMixer.CurrentSnapshot = this;
        }
    }

    /// <summary>
    /// Exposed parameters by name, and the snapshot last transitioned to.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> mParameters = new Dictionary<string, float>();

        /// <summary>
        /// Stand-in only: the snapshot last transitioned to.
        /// </summary>
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }

        public bool SetFloat(string aName, float aValue)
        {
            mParameters[aName] = aValue;
            return true;
        }

        public bool GetFloat(string aName, out float aValue)
        {
            return mParameters.TryGetValue(aName, out aValue);
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>
    /// A blank placeholder clip with a frame count and rate.
    /// </summary>
    public sealed class VideoClip : Object
    {
        public ulong frameCount { get; set; } = 90;
        public double frameRate { get; set; } = 30;
        public double length { get { return frameCount / frameRate; } }
    }

    /// <summary>
    /// Prepares in a frame, advances its frame with game time while playing, and raises
    /// loopPointReached at the clip's end.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer aSource);

        public event EventHandler loopPointReached;

        bool mPreparing;
        double mFrame;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; } = new Texture2D();

        public float frameRate
        {
            get { return clip == null ? 0f : (float)clip.frameRate; }
        }

        public long frame
        {
            get { return (long)mFrame; }
            set { mFrame = value; }
        }

        public void Prepare()
        {
            if (clip != null && !isPrepared)
                mPreparing = true;
        }

        public void Play()
        {
            if (clip == null)
                return;
            isPrepared = true;
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            mFrame = 0;
        }

        public void EnableAudioTrack(ushort aTrackIndex, bool aEnabled) { }

        public void SetTargetAudioSource(ushort aTrackIndex, AudioSource aSource) { }

        void Update()
        {
            if (mPreparing)
            {
                mPreparing = false;
                isPrepared = true;
            }
            if (!isPlaying || clip == null)
                return;
            mFrame += Time.deltaTime * clip.frameRate;
            if (mFrame >= clip.frameCount)
            {
                mFrame = isLooping ? mFrame % clip.frameCount : clip.frameCount;
                isPlaying = isLooping;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
