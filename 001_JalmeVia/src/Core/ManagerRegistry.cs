/*
 * Builds persistent manager objects from a list of prefabs set in the inspector. On Start, each
 * prefab gets one node keyed by the type of its component named after the prefab, and this object
 * is kept across scene loads. Load or LoadAsync then instantiates every node as a child of this
 * object. Without dependencies they come in prefab order. With dependencies, a manager is only
 * built after every type named in its DependencyAttribute. All state is static, so once loading
 * finishes, later calls do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class Managers : MonoBehaviour
    {

        [SerializeField]
        private GameObject[] m_ManagerPrefabs;

        private static Managers mInstance;
        private static bool mIsLoaded;
        private static readonly Dictionary<Type, MonoBehaviour> mManagersInstanceMap = new Dictionary<Type, MonoBehaviour>();
        /// <summary>
        /// Every node by manager type. Linking and ordering look parents up here, and entries stay
        /// after loading.
        /// </summary>
        private static readonly Dictionary<Type, DependencyNode> mDependenciesList = new Dictionary<Type, DependencyNode>();
        /// <summary>
        /// Nodes not yet instantiated, in prefab order. Loading empties it, and an empty list makes
        /// Load and LoadAsync return at once.
        /// </summary>
        private static readonly List<DependencyNode> mNodeList = new List<DependencyNode>();

        private const string TAG = "Managers";

        /// <summary>
        /// Must run before LoadAsync, which starts its coroutine on the instance stored here.
        /// </summary>
        private void Start()
        {
            mInstance = this;
            for (int i = 0; i < m_ManagerPrefabs.Length; ++i)
            {
                if (!m_ManagerPrefabs[i])
                {
                    continue;
                }
                // A prefab that throws while its node is made is skipped, and the remaining
                // prefabs still register.
                try
                {
                    CreateNode(m_ManagerPrefabs[i]);
                }
                catch (Exception)
                {
                }
            }
            // Keeps this object, and the manager instances later parented to it, across scene
            // loads.
            DontDestroyOnLoad(this);
        }

        public static bool IsReady()
        {
            // This bypasses Unity's overloaded null check, so it only asks whether Start has
            // stored an instance.
            return !object.ReferenceEquals(mInstance, null);
        }

        public static bool IsLoaded()
        {
            return mIsLoaded;
        }

        private static void CreateNode(GameObject aPrefab)
        {
            // The prefab's name is used as a type name for the lookup, so a prefab named
            // differently from its manager class gets no node.
            var component = aPrefab.GetComponent(aPrefab.name);
            if (!object.ReferenceEquals(component, null))
            {
                Type prefabType = component.GetType();
                // A second prefab for a type that is already registered is ignored, so the first
                // one wins.
                if (!mDependenciesList.ContainsKey(prefabType))
                {
                    DependencyNode node = new DependencyNode(aPrefab, prefabType);
                    mDependenciesList.Add(prefabType, node);
                    mNodeList.Add(node);
                }
            }
        }

        /// <summary>
        /// Records each type listed in a manager's DependencyAttribute as a parent, and adds the
        /// reverse link on that parent's node. Example: if A lists B, node A gets parent B and node
        /// B gets child A. A listed type with no node throws, and Load lets that exception out.
        /// </summary>
        private static void LinkDependencies(Type aType)
        {
            if (mDependenciesList.ContainsKey(aType))
            {
                DependencyNode node = mDependenciesList[aType];
                var attributes = aType.GetCustomAttributes(true);
                foreach (object attribute in attributes)
                {
                    if (attribute is DependencyAttribute)
                    {
                        Type[] dependencies = (attribute as DependencyAttribute).Dependencies;
                        foreach (Type dependency in dependencies)
                        {
                            if (mDependenciesList.ContainsKey(dependency))
                            {
                                node.SetParent(dependency);
                                mDependenciesList[dependency].SetChild(aType);
                            }
                            else
                            {
                                string message = string.Format(
                                    "Manager {0} not found and {1} need that!",
                                    dependency,
                                    aType);
                                throw new Exception(message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With dependencies, every type is linked first. The list is then scanned repeatedly: the
        /// first node whose parents are all processed is built and removed, and the scan restarts.
        /// Example: for [A, B] where A lists B, the first scan skips A and builds B, and the second
        /// scan builds A.
        /// </summary>
        public static void Load(bool aIsDependenciesEnabled = false)
        {
            if (mNodeList.Count == 0 || mIsLoaded)
            {
                return;
            }

            if (aIsDependenciesEnabled)
            {
                // Resolve dependencies
                foreach (Type type in mDependenciesList.Keys)
                {
                    LinkDependencies(type);
                }

                // Instantiate nodes
                while (mNodeList.Count > 0)
                {
                    for (int i = 0; i < mNodeList.Count; ++i)
                    {
                        DependencyNode node = mNodeList[i];
                        if (!HaveUnprocessedParent(node))
                        {
                            InstantiateNode(node);
                            mNodeList.Remove(node);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Instantiate nodes
                foreach (DependencyNode node in mNodeList)
                {
                    InstantiateNode(node);
                }
                mNodeList.Clear();
            }
            mIsLoaded = true;
        }

        /// <summary>
        /// Returns at once. The caller polls IsDone and Progress on the returned object while the
        /// coroutine works over later frames.
        /// </summary>
        public static AsyncManagersLoadInfo LoadAsync(bool aIsDependenciesEnabled = false)
        {
            AsyncManagersLoadInfo asyncLoad = new AsyncManagersLoadInfo();
            mInstance.StartCoroutine(mInstance.InstantiateManagers(aIsDependenciesEnabled, asyncLoad));
            return asyncLoad;
        }

        /// <summary>
        /// Follows the same steps as Load, but yields before each link and each instantiation, so
        /// at most one step runs each time Unity resumes it.
        /// </summary>
        private System.Collections.IEnumerator InstantiateManagers(bool aIsDependenciesEnabled, AsyncManagersLoadInfo aAsyncLoad)
        {
            // Nothing left to load: the info object is done at once.
            if (mNodeList.Count == 0 || mIsLoaded)
            {
                aAsyncLoad.SetCompleted();
                yield break;
            }

            aAsyncLoad.SetProgress(0.0f);
            int loadIndex = 0;
            int loadCount = mNodeList.Count;
            if (aIsDependenciesEnabled)
            {
                // Resolve dependencies
                foreach (Type type in mDependenciesList.Keys)
                {
                    yield return aAsyncLoad;
                    LinkDependencies(type);
                }

                // Instantiate nodes
                while (mNodeList.Count > 0)
                {
                    for (int i = 0; i < mNodeList.Count; ++i)
                    {
                        DependencyNode node = mNodeList[i];
                        if (!HaveUnprocessedParent(node))
                        {
                            yield return aAsyncLoad;
                            InstantiateNode(node);
                            mNodeList.RemoveAt(i);
                            break;
                        }
                    }
                    // loadIndex++ passes the old count, so with 4 nodes progress reads 0, 0.25,
                    // 0.5 and 0.75. Only IsDone marks the end.
                    aAsyncLoad.SetProgress(loadIndex++ / (float)loadCount);
                }
            }
            else
            {
                // Instantiate nodes
                foreach (DependencyNode node in mNodeList)
                {
                    yield return aAsyncLoad;
                    InstantiateNode(node);
                    aAsyncLoad.SetProgress(loadIndex++ / (float)loadCount);
                }
                mNodeList.Clear();
            }
            aAsyncLoad.SetCompleted();
            mIsLoaded = true;
        }

        private static void InstantiateNode(DependencyNode aNode)
        {
            // The Managers object was made persistent in Start, and parenting to it carries that
            // over. The rename drops the clone suffix Unity adds to instance names.
            GameObject instance = Instantiate(aNode.Prefab, mInstance.transform);
            instance.name = aNode.Prefab.name;
            aNode.SetProcessed();
        }

        /// <summary>
        /// True while any parent of the node is still not instantiated. Every parent type has a
        /// node, because LinkDependencies throws before recording a parent that has none.
        /// </summary>
        private static bool HaveUnprocessedParent(DependencyNode aNode)
        {
            if (aNode.HaveParent)
            {
                foreach (Type parent in aNode.Parents)
                {
                    DependencyNode parentNode = mDependenciesList[parent];
                    if (!parentNode.IsProcessed)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Handle polled by LoadAsync callers. Progress rises from 0 as nodes are built, and IsDone
    /// becomes true once and then stays true.
    /// </summary>
    public class AsyncManagersLoadInfo
    {
        public float Progress
        {
            get
            {
                return mProgress;
            }
        }

        public bool IsDone
        {
            get
            {
                return mIsDone;
            }
        }

        private float mProgress;
        private bool mIsDone;

        internal void SetProgress(float aValue)
        {
            mProgress = aValue;
        }

        internal void SetCompleted()
        {
            mIsDone = true;
        }
    }
}
