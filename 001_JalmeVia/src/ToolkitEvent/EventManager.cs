using System.Collections.Generic;
using UnityEngine;
using System;

namespace ToolkitEvent
{
    ///
    /// Global event handler. 
    /// Attached and call AddListener function to begin listening for events.
    /// Call Dispatch to raise an event.
    /// 
    public class EventManager : MonoSingleton<EventManager>
    {
        /// <summary>
        /// While paused, DispatchAsync refuses new events and returns false, so those events are
        /// lost rather than delayed.
        /// </summary>
        private bool mIsApplicationPaused;
        ///
        /// Current events
        /// 
        private readonly Dictionary<EGlobalEvent, CustomEvent> mEvents = new Dictionary<EGlobalEvent, CustomEvent>();
        /// <summary>
        /// query the event
        /// </summary>
        private readonly List<EventInfo> mAsyncEvents = new List<EventInfo>();

        /// <summary>
        /// Events whose listener count reached zero. They are removed from mEvents only at the end
        /// of Update, so an EventInfo waiting in the queue never points at an event that was
        /// already dropped.
        /// </summary>
        private readonly List<EGlobalEvent> mEventToDelete = new List<EGlobalEvent>();
        private readonly List<EventInfo> mProcessList = new List<EventInfo>();
        class EventInfo
        {
            public EGlobalEvent mEventType;
            public CustomEvent mEvent;
        }
        ///
        /// START DEFINE GLOBAL EVENT LISTENER
        /// ==================================
        /// 
        /// <value>The events.</value>
        public Dictionary<EGlobalEvent, CustomEvent> Events
        {
            get
            {
                return mEvents;
            }
        }

        protected override void Init()
        {
        }

        /// <summary>
        /// Clears without dispatching, so anything still queued is discarded.
        /// </summary>
        private void OnDestroy()
        {
            mEvents.Clear();
            mAsyncEvents.Clear();
            mEventToDelete.Clear();
            mProcessList.Clear();
        }

        void OnApplicationPause(bool aIsPaused)
        {
            mIsApplicationPaused = aIsPaused;
        }

        ///
        /// REMOVE LISTENER
        /// ====================
        /// 
        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener(EGlobalEvent aEvent, Action aFunction)
        {
            // An event with no entry is ignored. Removing a listener that was never added is a
            // no-op.
            if (mEvents.ContainsKey(aEvent))
            {
                mEvents[aEvent].RemoveListener(aFunction);
                CheckRef(aEvent);
            }

        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1>(EGlobalEvent aEvent, Action<T1> aFunction)
        {
            if (mEvents.ContainsKey(aEvent))
            {
                mEvents[aEvent].RemoveListener<T1>(aFunction);
                CheckRef(aEvent);
            }

        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aFunction)
        {
            if (mEvents.ContainsKey(aEvent))
            {
                mEvents[aEvent].RemoveListener<T1, T2>(aFunction);
                CheckRef(aEvent);
            }

        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1, T2, T3>(EGlobalEvent aEvent, Action<T1, T2, T3> aFunction)
        {
            if (mEvents.ContainsKey(aEvent))
            {
                mEvents[aEvent].RemoveListener<T1, T2, T3>(aFunction);
                CheckRef(aEvent);
            }

        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1, T2, T3, T4>(EGlobalEvent aEvent, Action<T1, T2, T3, T4> aFunction)
        {
            if (mEvents.ContainsKey(aEvent))
            {
                mEvents[aEvent].RemoveListener<T1, T2, T3, T4>(aFunction);
                CheckRef(aEvent);
            }

        }
        ///
        /// ADD LISTENER
        /// ====================
        /// 
        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void AddListener(EGlobalEvent aEvent, Action aFunction)
        {
            CheckEvent(aEvent);
            mEvents[aEvent].AddListener(aFunction);
        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void AddListener<T1>(EGlobalEvent aEvent, Action<T1> aFunction)
        {
            CheckEvent(aEvent);
            mEvents[aEvent].AddListener(aFunction);
        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void AddListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aFunction)
        {
            CheckEvent(aEvent);
            mEvents[aEvent].AddListener(aFunction);
        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void AddListener<T1, T2, T3>(EGlobalEvent aEvent, Action<T1, T2, T3> aFunction)
        {
            CheckEvent(aEvent);
            mEvents[aEvent].AddListener(aFunction);
        }

        /// <param name="aEvent">A event.</param>
        /// <param name="aFunction">A function.</param>
        public void AddListener<T1, T2, T3, T4>(EGlobalEvent aEvent, Action<T1, T2, T3, T4> aFunction)
        {
            CheckEvent(aEvent);
            mEvents[aEvent].AddListener(aFunction);
        }

        /// <summary>
        /// Dispatch an event
        /// </summary>
        /// <param name="aEvent">A event.</param>
        /// <param name="aParams">A parameters.</param>
        public bool Dispatch(EGlobalEvent aEvent, params object[] aParams)
        {
            if (mEvents.ContainsKey(aEvent))
            {
                mEvents[aEvent].Dispatch(aParams);
                CheckRef(aEvent);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Dispatch an event after a frame
        /// </summary>
        /// <param name="aEvent">A event.</param>
        /// <param name="aParams">A parameters.</param>
        public bool DispatchAsync(EGlobalEvent aEvent, params object[] aParams)
        {
            // The parameters are queued on the CustomEvent itself. The EventInfo only tells Update
            // which event to flush, and several entries for one event are fine, because a second
            // flush of an empty queue does nothing.
            if (mEvents.ContainsKey(aEvent) && !mIsApplicationPaused)
            {
                mEvents[aEvent].DispatchAsync(aParams);
                var eventInfo = new EventInfo();
                eventInfo.mEvent = mEvents[aEvent];
                eventInfo.mEventType = aEvent;
                mAsyncEvents.Add(eventInfo);
                CheckRef(aEvent);
                return true;
            }

            return false;
        }

        private void Update()
        {
            if (mAsyncEvents != null)
            {
                //Could be cascading event call where events might generate new events in AsyncEvents
                int nestedCount = 0;
                while (mAsyncEvents.Count > 0)
                {
                    mProcessList.Clear();
                    // A snapshot, because flushing can queue new async events into mAsyncEvents.
                    // Those run in the next round of the while loop, still within this frame.
                    mProcessList.AddRange(mAsyncEvents);
                    mAsyncEvents.Clear();
                    for (int i = 0; i < mProcessList.Count; i++)
                    {
                        mProcessList[i].mEvent.FlushAsyncCommand();
                        CheckRef(mProcessList[i].mEventType);
                    }
                    if (nestedCount++ > 100)
                    {
                        Debug.LogError("Infinite loop detected");
                        break;
                    }
                }
                // Deleting runs after all flushing. An event that gains a listener again in this
                // frame is kept with its new listener.
                for (int i = 0; i < mEventToDelete.Count; i++)
                {
                    if (mEvents.ContainsKey(mEventToDelete[i]))
                    {
                        mEvents[mEventToDelete[i]].CleanListener();
                        if (mEvents[mEventToDelete[i]].Count <= 0)
                        {
                            mEvents.Remove(mEventToDelete[i]);
                        }
                    }
                }
                mEventToDelete.Clear();
            }
        }

        private void CheckRef(EGlobalEvent aEvent)
        {
            // Marks the event for deletion when it has no listeners. Listeners that are only
            // marked for removal still count, so a deferred removal can leave the event alive.
            if (mEvents[aEvent].Count <= 0)
            {
                mEventToDelete.Add(aEvent);
            }
        }

        private void CheckEvent(EGlobalEvent aEvent)
        {
            if (!mEvents.ContainsKey(aEvent))
            {
                mEvents.Add(aEvent, new CustomEvent());
            }
        }

        ///
        /// END DEFINE GLOBAL EVENT LISTENER
        /// ====================
    }
}
