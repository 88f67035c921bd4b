// Stand-in for the Unity engine: the frame loop, Unity's messages, coroutines and time. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: the frame loop that the host drives. One step is one frame of simulated time.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<Object> mPendingDestroys = new List<Object>();

        public static int FrameCount { get; private set; }

        /// <summary>
        /// Runs one frame: scene loads, Start, Update, coroutines, LateUpdate, OnGUI, then the
        /// destroys asked for during the frame.
        /// </summary>
        public static void Step(float aDeltaTime)
        {
            FrameCount++;
            // There is no time scale in this stub, so time and deltaTime take the raw step; Unity
            // multiplies both by Time.timeScale.
            Time.deltaTime = aDeltaTime;
            Time.time += aDeltaTime;
            // This is advanced by the simulated step, so it stays equal to Time.time after a
            // reset; in Unity it is the real time since startup and does not follow the frame
            // steps.
            Time.realtimeSinceStartup += aDeltaTime;

            SceneManagement.SceneManager.RunPendingLoads();
            foreach (Behaviour lBehaviour in LiveBehaviours())
            {
                if (!lBehaviour.mStarted && lBehaviour.isActiveAndEnabled)
                {
                    lBehaviour.mStarted = true;
                    Messages.Send(lBehaviour, "Start");
                }
            }
            SendToStarted("Update");
            foreach (Coroutine lCoroutine in Coroutines.ToArray())
            {
                if (Coroutines.Contains(lCoroutine))
                    lCoroutine.Tick();
            }
            SendToStarted("LateUpdate");
            GUI.BeginPass();
            // OnGUI is sent once per frame here, while Unity calls it more than once a frame: for
            // the layout and repaint events, and again for input events.
            SendToStarted("OnGUI");
            DestroyPending();
            Input.EndFrame();
        }

        /// <summary>
        /// Steps frames of the given length until the total time has passed.
        /// </summary>
        public static void Run(float aSeconds, float aDeltaTime = 0.05f)
        {
            for (float lElapsed = 0; lElapsed < aSeconds - 0.0001f; lElapsed += aDeltaTime)
                Step(aDeltaTime);
        }

        /// <summary>
        /// Unity's OnApplicationPause, to every live behaviour.
        /// </summary>
        public static void ApplicationPause(bool aPaused)
        {
            foreach (Behaviour lBehaviour in LiveBehaviours())
                Messages.Send(lBehaviour, "OnApplicationPause", aPaused);
        }

        /// <summary>
        /// Destroys every object and coroutine and resets the time, so a test can boot again.
        /// </summary>
        public static void Reset()
        {
            // Objects that an OnDestroy creates are destroyed in the next pass.
            for (int lPass = 0; lPass < 10 && Objects.Count > 0; ++lPass)
            {
                foreach (GameObject lObject in Objects.ToArray())
                {
                    if (lObject.transform.parent == null)
                        mPendingDestroys.Add(lObject);
                }
                DestroyPending();
            }
            Objects.Clear();
            Coroutines.Clear();
            Time.time = 0;
            Time.realtimeSinceStartup = 0;
            FrameCount = 0;
            SceneManagement.SceneManager.Reset();
        }

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            return Objects.ToArray().Where(o => !o.mDestroyed && !o.IsPrefabPart)
                .SelectMany(o => o.Components.ToArray()).OfType<Behaviour>();
        }

        static void SendToStarted(string aMessage)
        {
            foreach (Behaviour lBehaviour in LiveBehaviours())
            {
                if (lBehaviour.mStarted && !lBehaviour.mDestroyed && lBehaviour.isActiveAndEnabled)
                    Messages.Send(lBehaviour, aMessage);
            }
        }

        internal static void QueueDestroy(Object aObject)
        {
            if (!mPendingDestroys.Contains(aObject))
                mPendingDestroys.Add(aObject);
        }

        static void DestroyPending()
        {
            while (mPendingDestroys.Count > 0)
            {
                Object lObject = mPendingDestroys[0];
                mPendingDestroys.RemoveAt(0);
                if (lObject is GameObject lGameObject)
                    DestroyGameObject(lGameObject);
                else if (lObject is Component lComponent && !(lObject is Transform))
                    DestroyComponent(lComponent);
                else if (!(lObject is Transform))
                    lObject.mDestroyed = true;
            }
        }

        static void DestroyGameObject(GameObject aObject)
        {
            if (aObject.mDestroyed)
                return;
            foreach (Transform lChild in aObject.transform.Children.ToArray())
                DestroyGameObject(lChild.gameObject);
            foreach (Component lComponent in aObject.Components.ToArray())
            {
                if (!(lComponent is Transform))
                    DestroyComponent(lComponent);
            }
            aObject.transform.SetParent(null);
            aObject.transform.mDestroyed = true;
            aObject.mDestroyed = true;
            Objects.Remove(aObject);
        }

        static void DestroyComponent(Component aComponent)
        {
            if (aComponent.mDestroyed)
                return;
            if (aComponent is Behaviour lBehaviour && lBehaviour.mAwoken)
                Messages.Send(lBehaviour, "OnDestroy");
            Coroutines.RemoveAll(c => c.Owner == aComponent);
            aComponent.mDestroyed = true;
            aComponent.gameObject.Detach(aComponent);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            var lCoroutine = new Coroutine(aOwner, aRoutine);
            Coroutines.Add(lCoroutine);
            lCoroutine.Advance();
            return lCoroutine;
        }
    }

    /// <summary>
    /// Unity's messages found by name on the most derived type, private ones too.
    /// </summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> mCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type aType, string aName, int aArgCount)
        {
            if (mCache.TryGetValue((aType, aName, aArgCount), out MethodInfo lFound))
                return lFound;
            for (Type lType = aType; lType != null && lFound == null; lType = lType.BaseType)
            {
                lFound = lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == aName && m.GetParameters().Length == aArgCount && !m.IsGenericMethod);
            }
            mCache[(aType, aName, aArgCount)] = lFound;
            return lFound;
        }

        internal static void Send(Component aTarget, string aMessage, params object[] aArgs)
        {
            MethodInfo lMethod = Find(aTarget.GetType(), aMessage, aArgs.Length);
            if (lMethod != null)
                Call(aTarget, lMethod, aArgs);
        }

        /// <summary>
        /// An exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static object Call(object aTarget, MethodInfo aMethod, object[] aArgs)
        {
            try
            {
                return aMethod.Invoke(aTarget, aArgs);
            }
            catch (TargetInvocationException lException)
            {
                Debug.LogException(lException.InnerException);
                return null;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float aSeconds)
        {
            mSeconds = aSeconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> mPredicate;

        public WaitWhile(Func<bool> aPredicate)
        {
            mPredicate = aPredicate;
        }

        public override bool keepWaiting
        {
            get { return mPredicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool mDone;

        /// <summary>
        /// Stand-in only: the frame from which the operation counts as done.
        /// </summary>
        internal int mDoneAtFrame = int.MaxValue;

        public bool isDone
        {
            // The operation is done when it is marked done or when the frame count reaches the
            // chosen frame; in Unity the engine's own loading work decides this.
            get { return mDone || Engine.FrameCount >= mDoneAtFrame; }
            internal set { mDone = value; }
        }
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators, the top one running, and what it waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        object mWaitingFor;
        float mWaitUntil;

        internal Coroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            Owner = aOwner;
            Routine = aRoutine;
            mStack.Push(aRoutine);
        }

        internal bool IsFinished
        {
            get { return mStack.Count == 0; }
        }

        internal void Tick()
        {
            if (Owner == null || !Owner.gameObject.activeInHierarchy)
            {
                Engine.Coroutines.Remove(this);
                return;
            }
            if (IsWaiting())
                return;
            Advance();
        }

        bool IsWaiting()
        {
            switch (mWaitingFor)
            {
                case WaitForSeconds _:
                    return Time.time < mWaitUntil - 0.00001f;
                case Coroutine lOther:
                    return !lOther.IsFinished && Engine.Coroutines.Contains(lOther);
                case AsyncOperation lOperation:
                    return !lOperation.isDone;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs the top enumerator to its next yield. A nested enumerator runs at once, as Unity does.
        /// </summary>
        internal void Advance()
        {
            mWaitingFor = null;
            while (mStack.Count > 0)
            {
                IEnumerator lTop = mStack.Peek();
                bool lMoved;
                try
                {
                    lMoved = lTop.MoveNext();
                }
                catch (Exception lException)
                {
                    Debug.LogException(lException);
                    mStack.Clear();
                    break;
                }
                if (!lMoved)
                {
                    mStack.Pop();
                    continue;
                }
                object lYielded = lTop.Current;
                if (lYielded is IEnumerator lNested && !(lYielded is CustomYieldInstruction))
                {
                    mStack.Push(lNested);
                    continue;
                }
                if (lYielded is CustomYieldInstruction lCustom)
                {
                    mStack.Push(lCustom);
                    return;
                }
                mWaitingFor = lYielded;
                if (lYielded is WaitForSeconds lSeconds)
                    mWaitUntil = Time.time + lSeconds.mSeconds;
                return;
            }
            Engine.Coroutines.Remove(this);
        }
    }
}
