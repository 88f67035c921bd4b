using System;
using System.Collections.Generic;
using UnityEngine;


namespace MCPP
{
    public class MCPPKit : MonoBehaviour
    {
        // Callbacks
        public event Action<ReleaseInfo> OnReceiveReleaseInfo = (releaseInfo) => { };

        private static MCPPKit shared;
        public static MCPPKit Shared {
            get {
                // Unity's overloaded bool also treats a destroyed component as missing. In that
                // case a new object is created and the Android bridge is configured again. The
                // object outlives scene loads, so a reply from the Java thread finds it there.
                if(!shared) {
                    var go = new GameObject("Shared MCPPKit Object");
                    DontDestroyOnLoad(go);
                    shared = go.AddComponent<MCPPKit>();
                    AndroidPlugin.Config();
                }

                return shared;
            }
        }

        public void GetNextReleaseInfo(string host, string port, string channel, string currentVersion) {
            AndroidPlugin.GetNextReleaseInfo(host, port, channel, currentVersion);
        }

        void OnApplicationPause(bool pauseStatus)
        {
        }

        /// <summary>
        /// Runs queued callbacks on the main thread once per frame. Handlers run while the lock is
        /// held, so enqueuing from another thread waits until the queue is drained.
        /// </summary>
        public void Update()
        {
            lock(ExecuteOnMainThread)
            {
                while(ExecuteOnMainThread.Count > 0) {
                    Action executionCallback = ExecuteOnMainThread.Dequeue();
                    executionCallback();
                }
            }
        }

        /// <summary>
        /// May be called off the main thread; it only queues the event, and Update raises it.
        /// </summary>
        internal void DidReceiveReleaseInfo(ReleaseInfo releaseInfo)
        {
            lock(ExecuteOnMainThread)
            {
                ExecuteOnMainThread.Enqueue(() =>
                {
                    OnReceiveReleaseInfo(releaseInfo);
                });
            }
        }

        /// <summary>
        /// Static, so the queue is shared by every MCPPKit instance.
        /// </summary>
        static Queue<Action> ExecuteOnMainThread = new Queue<Action>();
    }

    public class ReleaseInfo {
        public string payloadURL;
        public string signingKey;
        public byte[] signature;
        public string version;
        public string checksum;
        public bool released;
        public long releasedAt;
    }
}
