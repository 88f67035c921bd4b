/*
 * Keeps a list of callbacks taking zero to four parameters, each wrapped in a typed listener
 * object, and calls them all when the event is dispatched with an object array of arguments.
 * Dispatch finds each wrapper's Dispatch method by reflection, so argument count and types are
 * checked only at call time. Removals made while a dispatch is running are only marked in a
 * pending list and applied once the outermost dispatch returns, which keeps list indices stable
 * during the loop. DispatchAsync merely queues argument arrays; FlushAsyncCommand, called from
 * EventManager's Update, dispatches them later in order.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace ToolkitEvent
{
    /// <summary>
    /// One instance serves one event key in EventManager; nothing here ties a listener's parameter
    /// types to the arguments later dispatched.
    /// </summary>
    public class CustomEvent
    {
        ///
        /// List of listeners
        /// 
        /// <value>The m listeners.</value>
        private readonly List<BaseListener> mListeners;
        /// <summary>
        /// Listeners marked for removal but still present in mListeners: entries marked by
        /// RemoveListener during a dispatch, and entries whose target reported null while
        /// dispatching. They are purged when no dispatch is running, by RemoveListener, by the
        /// outermost Dispatch or by CleanListener.
        /// </summary>
        private readonly List<BaseListener> mDeletedListener;

        /// <summary>
        /// Nested dispatch count
        /// </summary>
        /// <value>The m nested dispatch count.</value>
        protected int mNestedDispatchCount;

        /// <summary>
        /// Async command queue
        /// </summary>
        /// <value>The m command queue.</value>
        private List<object[]> mCommandQueue;

        /// <summary>
        /// Base class for listeners
        /// </summary>
        abstract class BaseListener
        {
            /// <summary>
            /// True when the callback's target object is not null yet compares equal to null, as a
            /// destroyed Unity object does through its equality override; Dispatch then skips the
            /// listener and marks it for removal. Callbacks on static methods have a null target
            /// and never report null.
            /// </summary>
            public abstract bool IsNull();

            /// <summary>
            /// Text used only by the logging helpers, in the form target =&gt; method.
            /// </summary>
            public abstract string GetTargetName();
        }

        class Listener0 : BaseListener
        {
            public Action mCallback;

            public override bool IsNull()
            {
                return mCallback.Target != null && mCallback.Target.Equals(null);
            }

            /// <summary>
            /// CustomEvent.Dispatch finds this method by the name Dispatch through reflection, so
            /// each listener class must keep exactly one public method with that name and matching
            /// parameters.
            /// </summary>
            public void Dispatch()
            {
                if (mCallback != null)
                {
                    mCallback();
                }
            }

            public override string GetTargetName()
            {
                // Target is null for static methods, which read as Unknown.
                return (mCallback.Target ?? "Unknown").ToString() + " => " + mCallback.Method.ToString();
            }
        }

        class Listener1<T1> : BaseListener
        {
            public Action<T1> mCallback;

            public override bool IsNull()
            {
                return mCallback.Target != null && mCallback.Target.Equals(null);
            }

            public void Dispatch(T1 p1)
            {
                if (mCallback != null)
                {
                    mCallback(p1);
                }

            }

            public override string GetTargetName()
            {
                // Unknown is used when the target is null, as for a static method, giving the same
                // text as the other listener classes.
                string retVal = "Unknown";
                if (mCallback.Target != null)
                {
                    retVal = mCallback.Target.ToString();
                }
                retVal += " => " + mCallback.Method.ToString();
                return retVal;
            }
        }


        class Listener2<T1, T2> : BaseListener
        {
            public System.Action<T1, T2> mCallback;

            public override bool IsNull()
            {
                return mCallback.Target != null && mCallback.Target.Equals(null);
            }

            public void Dispatch(T1 p1, T2 p2)
            {
                if (mCallback != null)
                {
                    mCallback(p1, p2);
                }
            }

            public override string GetTargetName()
            {
                return (mCallback.Target ?? "Unknown").ToString() + " => " + mCallback.Method.ToString();
            }
        }


        class Listener3<T1, T2, T3> : BaseListener
        {
            public System.Action<T1, T2, T3> mCallback;

            public override bool IsNull()
            {
                return mCallback.Target != null && mCallback.Target.Equals(null);
            }

            public void Dispatch(T1 p1, T2 p2, T3 p3)
            {
                if (mCallback != null)
                {
                    mCallback(p1, p2, p3);
                }
            }

            public override string GetTargetName()
            {
                return (mCallback.Target ?? "Unknown").ToString() + " => " + mCallback.Method.ToString();
            }
        }


        class Listener4<T1, T2, T3, T4> : BaseListener
        {
            public System.Action<T1, T2, T3, T4> mCallback;

            public override bool IsNull()
            {
                return mCallback.Target != null && mCallback.Target.Equals(null);
            }

            public void Dispatch(T1 p1, T2 p2, T3 p3, T4 p4)
            {
                if (mCallback != null)
                {
                    mCallback(p1, p2, p3, p4);
                }
            }

            public override string GetTargetName()
            {
                return (mCallback.Target ?? "Unknown").ToString() + " => " + mCallback.Method.ToString();
            }
        }

        /// <summary>
        /// mCommandQueue is left null here and created by the first DispatchAsync.
        /// </summary>
        public CustomEvent()
        {
            mListeners = new List<BaseListener>();
            mDeletedListener = new List<BaseListener>();
            mNestedDispatchCount = 0;
        }
        ///
        /// Event count
        /// 
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                // Includes listeners already marked for removal until they are purged, which is
                // why EventManager calls CleanListener before testing this for zero.
                return mListeners.Count;
            }
        }
        public void PrintListeners()
        {
            for (int i = 0; i < mListeners.Count; i++)
            {
                // Wrapped in Unity rich-text tags so the console shows it in bold yellow.
                Debug.Log("<color=yellow><B>Listener: " + mListeners[i].GetTargetName() + "</B></color>");
            }
        }
        public string GetListenerStr()
        {
            string retVal = string.Empty;
            for (int i = 0; i < mListeners.Count; i++)
            {
                retVal += "{Listener :: " + mListeners[i].GetTargetName() + "}";
            }
            return retVal;
        }

        public List<string> GetAllReferences()
        {
            var retVal = new List<string>();
            for (int i = 0; i < mListeners.Count; i++)
            {
                retVal.Add("<color=yellow>Listener: " + mListeners[i].GetTargetName() + "</color>");
            }
            return retVal;
        }
        /// <summary>
        /// Removes the listeners that were deleted during nested dispatches
        /// </summary>
        public void CleanListener()
        {
            // Applies every pending removal; FlushAsyncCommand and EventManager's Update call it
            // after dispatching so listeners marked during a dispatch, or found with a null
            // target, leave the list.
            if (mDeletedListener.Count > 0)
            {
                //remove the listener delete in nested calls
                foreach (BaseListener item in mDeletedListener)
                {
                    mListeners.Remove(item);
                }
                mDeletedListener.Clear();
            }
        }


        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        public void AddListener(Action aFunction)
        {
            // No duplicate check: adding the same callback twice makes it run twice per dispatch.
            // A listener added while a dispatch is running is not called in that pass, because the
            // loop's count was read before it started.
            Listener0 newItem = new Listener0();
            newItem.mCallback = aFunction;
            mListeners.Add(newItem);
        }

        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        public void AddListener<T1>(Action<T1> aFunction)
        {

            Listener1<T1> newItem = new Listener1<T1>();
            newItem.mCallback = aFunction;
            mListeners.Add(newItem);
        }

        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        public void AddListener<T1, T2>(Action<T1, T2> aFunction)
        {
            Listener2<T1, T2> newItem = new Listener2<T1, T2>();
            newItem.mCallback = aFunction;
            mListeners.Add(newItem);
        }

        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        public void AddListener<T1, T2, T3>(Action<T1, T2, T3> aFunction)
        {
            Listener3<T1, T2, T3> newItem = new Listener3<T1, T2, T3>();
            newItem.mCallback = aFunction;
            mListeners.Add(newItem);
        }

        /// <summary>
        /// Adds the listener.
        /// </summary>
        /// <returns>The listener.</returns>
        public void AddListener<T1, T2, T3, T4>(Action<T1, T2, T3, T4> aFunction)
        {
            Listener4<T1, T2, T3, T4> newItem = new Listener4<T1, T2, T3, T4>();
            newItem.mCallback = aFunction;
            mListeners.Add(newItem);
        }
        /// <summary>
        /// Remove a listener
        /// </summary>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener(Action aFunction)
        {
            // Scans only listeners of the exact wrapper type for this signature, so a callback
            // registered through a different AddListener overload is never found here.
            for (int i = 0; i < mListeners.Count; i++)
            {
                Listener0 item = mListeners[i] as Listener0;
                if (item != null)
                {
                    // Delegate equality compares target and method, so an equal delegate built
                    // from the same method still matches. Only the first match not yet marked is
                    // marked, so a callback added twice needs two removals.
                    if (item.mCallback == aFunction && !mDeletedListener.Contains(item))
                    {
                        mDeletedListener.Add(item);
                        break;
                    }
                }
            }
            // Outside any dispatch the removal, together with any earlier pending marks, is
            // applied at once. Inside a dispatch the listener stays in mListeners until the
            // outermost Dispatch ends, so if it sits later in the list it is still called in that
            // same pass.
            if (mNestedDispatchCount <= 0)
            {
                if (mDeletedListener.Count > 0)
                {
                    //remove the listener delete in nested calls
                    foreach (BaseListener item in mDeletedListener)
                    {
                        mListeners.Remove(item);
                    }
                    mDeletedListener.Clear();
                }
            }
        }
        /// <summary>
        /// Remove a listener
        /// </summary>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1>(Action<T1> aFunction)
        {
            // Same marking and deferred purge as the parameterless overload, matched against
            // Listener1 wrappers of exactly T1.
            for (int i = 0; i < mListeners.Count; i++)
            {
                Listener1<T1> item = mListeners[i] as Listener1<T1>;
                if (item != null)
                {
                    if (item.mCallback == aFunction && !mDeletedListener.Contains(item))
                    {
                        mDeletedListener.Add(item);
                        break;
                    }
                }
            }
            if (mNestedDispatchCount <= 0)
            {
                if (mDeletedListener.Count > 0)
                {
                    //remove the listener delete in nested calls
                    foreach (BaseListener item in mDeletedListener)
                    {
                        mListeners.Remove(item);
                    }
                    mDeletedListener.Clear();
                }
            }
        }
        /// <summary>
        /// Remove a listener
        /// </summary>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1, T2>(Action<T1, T2> aFunction)
        {
            for (int i = 0; i < mListeners.Count; i++)
            {
                Listener2<T1, T2> item = mListeners[i] as Listener2<T1, T2>;
                if (item != null)
                {
                    if (item.mCallback == aFunction && !mDeletedListener.Contains(item))
                    {
                        mDeletedListener.Add(item);
                        break;
                    }
                }
            }
            if (mNestedDispatchCount <= 0)
            {
                if (mDeletedListener.Count > 0)
                {
                    //remove the listener delete in nested calls
                    foreach (BaseListener item in mDeletedListener)
                    {
                        mListeners.Remove(item);
                    }
                    mDeletedListener.Clear();
                }
            }
        }
        /// <summary>
        /// Remove a listener
        /// </summary>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1, T2, T3>(Action<T1, T2, T3> aFunction)
        {
            for (int i = 0; i < mListeners.Count; i++)
            {
                Listener3<T1, T2, T3> item = mListeners[i] as Listener3<T1, T2, T3>;
                if (item != null)
                {
                    if (item.mCallback == aFunction && !mDeletedListener.Contains(item))
                    {
                        mDeletedListener.Add(item);
                        break;
                    }
                }
            }
            if (mNestedDispatchCount <= 0)
            {
                if (mDeletedListener.Count > 0)
                {
                    //remove the listener delete in nested calls
                    foreach (BaseListener item in mDeletedListener)
                    {
                        mListeners.Remove(item);
                    }
                    mDeletedListener.Clear();
                }
            }
        }

        /// <summary>
        /// Remove a listener
        /// </summary>
        /// <param name="aFunction">A function.</param>
        public void RemoveListener<T1, T2, T3, T4>(Action<T1, T2, T3, T4> aFunction)
        {
            for (int i = 0; i < mListeners.Count; i++)
            {
                Listener4<T1, T2, T3, T4> item = mListeners[i] as Listener4<T1, T2, T3, T4>;
                if (item != null)
                {
                    if (item.mCallback == aFunction && !mDeletedListener.Contains(item))
                    {
                        mDeletedListener.Add(item);
                        break;
                    }
                }
            }
            if (mNestedDispatchCount <= 0)
            {
                // Same purge as the other overloads, done through CleanListener.
                CleanListener();
            }
        }
        /// <summary>
        /// Dispatch an event in an async call
        /// </summary>
        /// <param name="aParams">A parameters.</param>
        public void DispatchAsync(params object[] aParams)
        {
            // Created lazily, so an event never dispatched asynchronously carries no queue.
            if(mCommandQueue == null)
            {
                mCommandQueue = new List<object[]>();
            }
            // Only the argument array is stored; nothing reaches a listener until
            // FlushAsyncCommand runs.
            mCommandQueue.Add(aParams);
        }
        /// <summary>
        /// Dispatch an event
        /// </summary>
        /// <param name="aParams">A parameters.</param>
        public void Dispatch(params object[] aParams)
        {

            // Limits re-entry: a listener that dispatches this same event again raises the depth,
            // and calls beyond ten nested levels are dropped with an error log. Example: outer
            // Dispatch moves the count 0 to 1, a listener's inner Dispatch moves it to 2 and back
            // to 1, so only the outer call, on returning to 0, purges pending removals.
            if (mNestedDispatchCount < 10)
            {
                mNestedDispatchCount++;

                // The count is read once, so listeners added during the pass are skipped; removals
                // during the pass are deferred, so the indices up to cnt stay valid.
                for (int i = 0, cnt = mListeners.Count; i < cnt; i++)
                {
                    BaseListener item = mListeners[i];
                    if (!item.IsNull())
                    {
                        // Resolved on the concrete wrapper type, so the argument array must match
                        // that listener's parameter count and types; a mismatch throws in Invoke
                        // rather than at AddListener.
                        MethodInfo func = item.GetType().GetMethod("Dispatch");
                        try
                        {
                            // An exception thrown inside the callback reaches the catch wrapped by
                            // reflection; either way it is logged with every listener's name and
                            // the current stack, and the loop goes on to the next listener.
                            func.Invoke(item, aParams);
                        }
                        catch ( Exception e)
                        {
                            string allOwners = GetListenerStr();
                            string callstack = Environment.StackTrace;
                            Debug.LogError("Exception " + e + " \nthrown from listener at " + allOwners + " CallStack: " + callstack);
                        }
                    }
                    else
                    {
                        // A listener whose target reports null is not called and is marked for
                        // removal with the others.
                        mDeletedListener.Add(item);
                    }
                }
                mNestedDispatchCount--;

                // Only the outermost dispatch purges, since inner ones still have the outer loop
                // indexing mListeners.
                if (mNestedDispatchCount <= 0)
                {
                    if (mDeletedListener.Count > 0)
                    {
                        //remove the listener delete in nested calls
                        foreach (BaseListener item in mDeletedListener)
                        {
                            mListeners.Remove(item);
                        }
                        mDeletedListener.Clear();
                    }
                }
            }
            else
            {
                // The dropped dispatch is not queued or retried.
                string allOwners = GetListenerStr();
                string callstack = Environment.StackTrace;
                Debug.LogError("Nested Dispatch of the same event is ignored at " + allOwners + " CallStack: " + callstack);
            }

        }

        /// <summary>
        /// Processes all async dispatches
        /// </summary>
        public void FlushAsyncCommand() {
            if (mCommandQueue != null)
            {
                if( mCommandQueue.Count > 0)
                {
                    // Count is re-read each pass, so a DispatchAsync issued by a listener during
                    // the flush is appended and delivered in this same flush before Clear empties
                    // the queue. Each queued array goes through Dispatch, so the nesting limit and
                    // deferred removals apply.
                    for(int i = 0; i < mCommandQueue.Count; i ++)
                    {
                        Dispatch(mCommandQueue[i]);
                    }
                    mCommandQueue.Clear();
                }
            }
            // Runs even when the queue is empty so any removals still pending are applied.
            CleanListener();
        }
    }
}
