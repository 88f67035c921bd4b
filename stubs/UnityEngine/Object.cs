// Stand-in for the Unity engine: objects, game objects, components and transforms. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string mName;
        internal bool mDestroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return mName; }
        internal virtual void SetName(string aName) { mName = aName; }

        static bool IsNull(Object aObject)
        {
            return ReferenceEquals(aObject, null) || aObject.mDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object aObject)
        {
            return !IsNull(aObject);
        }

        /// <summary>
        /// As in Unity, a destroyed object equals null.
        /// </summary>
        public override bool Equals(object aOther)
        {
            if (aOther != null && !(aOther is Object))
                return false;
            return this == (Object)aOther;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// Deferred to the end of the frame, as Unity does.
        /// </summary>
        public static void Destroy(Object aObject)
        {
            if (!IsNull(aObject))
                Engine.QueueDestroy(aObject);
        }

        public static void DontDestroyOnLoad(Object aObject)
        {
            GameObject lObject = aObject as GameObject ?? (aObject as Component)?.gameObject;
            if (lObject != null)
                lObject.transform.root.gameObject.mScene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject lObject in Engine.Objects.ToArray())
            {
                if (!lObject.activeInHierarchy)
                    continue;
                T lFound = lObject.GetComponent<T>();
                if (lFound != null)
                    return lFound;
            }
            return null;
        }

        public static T Instantiate<T>(T aOriginal) where T : Object
        {
            return Instantiate(aOriginal, null);
        }

        /// <summary>
        /// Clones the whole hierarchy of a game object (or of a component's game object). References
        /// inside the clone to objects of the original hierarchy point at their clones.
        /// </summary>
        public static T Instantiate<T>(T aOriginal, Transform aParent) where T : Object
        {
            GameObject lSource = aOriginal as GameObject ?? (aOriginal as Component)?.gameObject;
            if (lSource == null)
            {
                T lCopy = (T)Activator.CreateInstance(aOriginal.GetType(), true);
                Cloner.CopyFields(aOriginal, lCopy, new Dictionary<Object, Object>());
                lCopy.name = aOriginal.name + "(Clone)";
                return lCopy;
            }

            var lMap = new Dictionary<Object, Object>();
            Cloner.Cloning = true;
            GameObject lClone;
            try
            {
                lClone = Cloner.CloneHierarchy(lSource, aParent, lMap);
                lClone.name = lSource.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> lPair in lMap.ToArray())
                    Cloner.CopyFields(lPair.Key, lPair.Value, lMap);
            }
            finally
            {
                Cloner.Cloning = false;
            }
            lClone.Activated();
            return (T)lMap[aOriginal];
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> mComponents = new List<Component>();
        bool mActiveSelf = true;
        internal bool mIsPrefab;
        internal string mScene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string aName) : this(aName, new Type[0])
        {
        }

        public GameObject(string aName, params Type[] aComponents)
        {
            name = aName;
            Transform lTransform = aComponents.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(lTransform);
            mScene = SceneManagement.SceneManager.CurrentScene;
            Engine.Objects.Add(this);
            foreach (Type lType in aComponents)
            {
                if (lType != typeof(RectTransform) && lType != typeof(Transform))
                    AddComponent(lType);
            }
        }

        /// <summary>
        /// Stand-in only: a prefab asset, never active, never updated; its clones are ordinary objects.
        /// </summary>
        public static GameObject CreatePrefab(string aName, params Type[] aComponents)
        {
            var lPrefab = new GameObject(aName);
            lPrefab.mIsPrefab = true;
            Engine.Objects.Remove(lPrefab);
            if (aComponents.Contains(typeof(RectTransform)))
                lPrefab.AddComponent<RectTransform>();
            foreach (Type lType in aComponents.Where(t => t != typeof(RectTransform)))
                lPrefab.AddComponent(lType);
            return lPrefab;
        }

        public Transform transform { get; private set; }

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (mDestroyed || !mActiveSelf)
                    return false;
                Transform lParent = transform.parent;
                return lParent == null ? !mIsPrefab : lParent.gameObject.activeInHierarchy;
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        internal IEnumerable<Component> Components
        {
            get { return mComponents; }
        }

        internal bool IsPrefabPart
        {
            get { return transform.root.gameObject.mIsPrefab; }
        }

        public void SetActive(bool aValue)
        {
            if (mActiveSelf == aValue)
                return;
            // Only Awake is sent here when an object becomes active, and nothing when it becomes
            // inactive; Unity also sends OnEnable and OnDisable to the enabled behaviours.
            mActiveSelf = aValue;
            if (aValue)
                Activated();
        }

        /// <summary>
        /// Awakes the components of this hierarchy that have become active for the first time.
        /// </summary>
        internal void Activated()
        {
            if (!activeInHierarchy)
                return;
            foreach (Component lComponent in mComponents.ToArray())
                (lComponent as Behaviour)?.AwakeOnce();
            foreach (Transform lChild in transform.Children.ToArray())
                lChild.gameObject.Activated();
        }

        internal void Attach(Component aComponent)
        {
            if (aComponent is Transform lTransform)
            {
                if (transform != null)
                {
                    lTransform.CopyHierarchy(transform);
                    mComponents.Remove(transform);
                }
                transform = lTransform;
                mComponents.Insert(0, aComponent);
            }
            else
            {
                mComponents.Add(aComponent);
            }
            aComponent.gameObject = this;
        }

        internal void Detach(Component aComponent)
        {
            mComponents.Remove(aComponent);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type aType)
        {
            if (aType == typeof(RectTransform) && transform is RectTransform)
                return transform;
            foreach (RequireComponent lRequired in aType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (mComponents.All(c => !lRequired.m_Type0.IsInstanceOfType(c)))
                    AddComponent(lRequired.m_Type0);
            }
            var lComponent = (Component)Activator.CreateInstance(aType, true);
            Attach(lComponent);
            // Unity sends Awake and then OnEnable to a new component on an active object; this
            // stub sends Awake only.
            if (activeInHierarchy)
                (lComponent as Behaviour)?.AwakeOnce();
            return lComponent;
        }

        public T GetComponent<T>()
        {
            foreach (Component lComponent in mComponents)
            {
                if (lComponent is T lFound && !lComponent.mDestroyed)
                    return lFound;
            }
            return default(T);
        }

        public Component GetComponent(string aTypeName)
        {
            return mComponents.FirstOrDefault(c => c.GetType().Name == aTypeName && !c.mDestroyed);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool aIncludeInactive)
        {
            var lResult = new List<T>();
            GetComponentsInChildren(aIncludeInactive, lResult);
            return lResult.FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform lCurrent = transform; lCurrent != null; lCurrent = lCurrent.parent)
            {
                T lFound = lCurrent.gameObject.GetComponent<T>();
                if (lFound != null)
                    return lFound;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var lResult = new List<T>();
            GetComponentsInChildren(false, lResult);
            return lResult.ToArray();
        }

        /// <summary>
        /// Depth first, this object included.
        /// </summary>
        public void GetComponentsInChildren<T>(bool aIncludeInactive, List<T> aResult)
        {
            if (!aIncludeInactive && !activeInHierarchy && !IsPrefabPart)
                return;
            if (!aIncludeInactive && !mActiveSelf)
                return;
            foreach (Component lComponent in mComponents)
            {
                if (lComponent is T lFound && !lComponent.mDestroyed)
                    aResult.Add(lFound);
            }
            foreach (Transform lChild in transform.Children)
                lChild.gameObject.GetComponentsInChildren(aIncludeInactive, aResult);
        }

        public static GameObject Find(string aName)
        {
            // The whole string is compared with each name here; Unity's Find also reads a name
            // holding '/' as a path down the hierarchy.
            return Engine.Objects.FirstOrDefault(o => o.name == aName && o.activeInHierarchy);
        }

        /// <summary>
        /// Calls the named method on every behaviour of this object that has one.
        /// </summary>
        public void SendMessage(string aMethodName, object aValue)
        {
            // An object with no method of that name is passed over silently here; by default,
            // Unity's SendMessage logs an error when nothing receives it.
            foreach (Component lComponent in mComponents.ToArray())
            {
                MethodInfo lMethod = Messages.Find(lComponent.GetType(), aMethodName, 1) ?? Messages.Find(lComponent.GetType(), aMethodName, 0);
                if (lMethod != null)
                    Messages.Call(lComponent, lMethod, lMethod.GetParameters().Length == 1 ? new[] { aValue } : new object[0]);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
        }

        internal override string GetName() { return gameObject?.name; }
        internal override void SetName(string aName) { gameObject.name = aName; }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool aIncludeInactive) { return gameObject.GetComponentInChildren<T>(aIncludeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> mChildren = new List<Transform>();
        Transform mParent;

        internal List<Transform> Children
        {
            get { return mChildren; }
        }

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            // Here the world position is the sum of the local positions up the chain; Unity also
            // applies each parent's rotation and scale.
            get { return mParent == null ? localPosition : mParent.position + localPosition; }
            set { localPosition = mParent == null ? value : value - mParent.position; }
        }

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return mParent == null ? this : mParent.root; }
        }

        public int childCount
        {
            get { return mChildren.Count; }
        }

        public void SetParent(Transform aParent)
        {
            SetParent(aParent, true);
        }

        public void SetParent(Transform aParent, bool aWorldPositionStays)
        {
            // aWorldPositionStays is ignored and localPosition is kept, so the world position
            // moves with the new parent. Unity, when that argument is true (the default for
            // SetParent and the parent setter), changes localPosition to keep the world position.
            mParent?.mChildren.Remove(this);
            mParent = aParent;
            if (aParent != null)
            {
                aParent.mChildren.Add(this);
                gameObject.mScene = aParent.root.gameObject.mScene;
                if (!Cloner.Cloning)
                    gameObject.Activated();
            }
        }

        public Transform GetChild(int aIndex)
        {
            return mChildren[aIndex];
        }

        /// <summary>
        /// Finds a descendant by a path of child names separated by '/'.
        /// </summary>
        public Transform Find(string aPath)
        {
            Transform lCurrent = this;
            foreach (string lName in aPath.Split('/'))
            {
                lCurrent = lCurrent.mChildren.FirstOrDefault(c => c.name == lName);
                if (lCurrent == null)
                    return null;
            }
            return lCurrent;
        }

        public IEnumerator GetEnumerator()
        {
            return mChildren.ToList().GetEnumerator();
        }

        internal void CopyHierarchy(Transform aFrom)
        {
            mParent = aFrom.mParent;
            if (mParent != null)
                mParent.mChildren[mParent.mChildren.IndexOf(aFrom)] = this;
            mChildren.AddRange(aFrom.mChildren);
            foreach (Transform lChild in mChildren)
                lChild.mParent = this;
            localPosition = aFrom.localPosition;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Rect rect
        {
            // Here the rect always starts at 0,0 and takes sizeDelta as its size. Unity places it
            // by the pivot and adds the span between the anchors, so sizeDelta is the size only
            // when the anchors meet.
            get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis aAxis, float aSize)
        {
            sizeDelta = aAxis == Axis.Horizontal ? new Vector2(aSize, sizeDelta.y) : new Vector2(sizeDelta.x, aSize);
        }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        internal bool mAwoken;
        internal bool mStarted;

        public bool enabled
        {
            get { return mEnabled; }
            // Only the flag changes here; in Unity, enabling or disabling a behaviour also sends
            // OnEnable or OnDisable.
            set { mEnabled = value; }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal void AwakeOnce()
        {
            if (mAwoken || mDestroyed)
                return;
            mAwoken = true;
            Messages.Send(this, "Awake");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator aRoutine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, aRoutine);
        }

        public void StopCoroutine(IEnumerator aRoutine)
        {
            Engine.Coroutines.RemoveAll(c => c.Owner == this && c.Routine == aRoutine);
        }

        public void StopCoroutine(Coroutine aCoroutine)
        {
            Engine.Coroutines.Remove(aCoroutine);
        }

        public void StopAllCoroutines()
        {
            Engine.Coroutines.RemoveAll(c => c.Owner == this);
        }
    }

    /// <summary>
    /// Copies what Unity would serialize from an original to its clone.
    /// </summary>
    static class Cloner
    {
        /// <summary>
        /// While a clone is made, nothing in it awakes: its fields are not copied yet.
        /// </summary>
        internal static bool Cloning;

        internal static GameObject CloneHierarchy(GameObject aSource, Transform aParent, Dictionary<Object, Object> aMap)
        {
            var lClone = new GameObject(aSource.name, aSource.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            lClone.SetActive(aSource.activeSelf);
            lClone.layer = aSource.layer;
            lClone.tag = aSource.tag;
            aMap[aSource] = lClone;
            aMap[aSource.transform] = lClone.transform;
            lClone.transform.localPosition = aSource.transform.localPosition;
            foreach (Component lComponent in aSource.Components.Skip(1))
            {
                var lCopy = (Component)Activator.CreateInstance(lComponent.GetType(), true);
                lClone.Attach(lCopy);
                aMap[lComponent] = lCopy;
            }
            if (aParent != null)
                lClone.transform.SetParent(aParent);
            else
                lClone.mScene = SceneManagement.SceneManager.CurrentScene;
            foreach (Transform lChild in aSource.transform.Children)
                CloneHierarchy(lChild.gameObject, lClone.transform, aMap);
            return lClone;
        }

        static bool IsSerialized(FieldInfo aField)
        {
            if (aField.IsStatic || aField.IsInitOnly || aField.IsLiteral || aField.IsNotSerialized)
                return false;
            if (typeof(Delegate).IsAssignableFrom(aField.FieldType))
                return false;
            return aField.IsPublic || aField.IsDefined(typeof(SerializeField), true);
        }

        internal static void CopyFields(object aFrom, object aTo, Dictionary<Object, Object> aMap)
        {
            for (Type lType = aFrom.GetType(); lType != null && lType != typeof(Component) && lType != typeof(Object) && lType != typeof(object); lType = lType.BaseType)
            {
                foreach (FieldInfo lField in lType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(lField))
                        lField.SetValue(aTo, CloneValue(lField.GetValue(aFrom), aMap, 0));
                }
            }
            if (aFrom is Behaviour lBehaviour)
                ((Behaviour)aTo).enabled = lBehaviour.enabled;
        }

        static object CloneValue(object aValue, Dictionary<Object, Object> aMap, int aDepth)
        {
            if (aValue == null || aValue is string || aValue.GetType().IsPrimitive || aValue.GetType().IsEnum || aDepth > 8)
                return aValue;
            if (aValue is Object lObject)
                return aMap.TryGetValue(lObject, out Object lMapped) ? lMapped : lObject;
            // A UnityEvent in a clone starts with no listeners here; Unity copies the persistent
            // listeners set in the inspector.
            if (aValue is Events.UnityEventBase)
                return Activator.CreateInstance(aValue.GetType(), true);
            Type lType = aValue.GetType();
            if (aValue is Array lArray)
            {
                Array lCopy = Array.CreateInstance(lType.GetElementType(), lArray.Length);
                for (int i = 0; i < lArray.Length; ++i)
                    lCopy.SetValue(CloneValue(lArray.GetValue(i), aMap, aDepth + 1), i);
                return lCopy;
            }
            if (lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var lCopy = (IList)Activator.CreateInstance(lType);
                foreach (object lItem in (IList)aValue)
                    lCopy.Add(CloneValue(lItem, aMap, aDepth + 1));
                return lCopy;
            }
            // An instance of a class without [Serializable] is shared by the original and the
            // clone here. Unity does not serialize such a field, so its clone keeps the value its
            // own initializer gives.
            if (!lType.IsValueType && !lType.IsDefined(typeof(SerializableAttribute), false))
                return aValue;
            object lClone = lType.IsValueType ? aValue : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(lType);
            for (Type lLevel = lType; lLevel != null && lLevel != typeof(object) && lLevel != typeof(ValueType); lLevel = lLevel.BaseType)
            {
                foreach (FieldInfo lField in lLevel.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!lField.IsStatic)
                        lField.SetValue(lClone, CloneValue(lField.GetValue(aValue), aMap, aDepth + 1));
                }
            }
            return lClone;
        }
    }
}
