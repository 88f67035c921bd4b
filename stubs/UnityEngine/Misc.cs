// Stand-in for the Unity engine: attributes, logging, application, input, maths, assets, scenes and web requests. Not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    #region Attributes

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string aHeader) { }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string aTooltip) { }
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string aMenu) { }
    }

    /// <summary>
    /// AddComponent adds the required component first when the object lacks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type aType)
        {
            m_Type0 = aType;
        }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    #endregion

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public class Debug
    {
        /// <summary>
        /// Stand-in only: where the log goes (standard error unless the host says otherwise).
        /// </summary>
        public static TextWriter Output = Console.Error;

        /// <summary>
        /// Stand-in only: every line logged, with its type, for a host or a test to read.
        /// </summary>
        public static event Action<LogType, string> LogReceived;

        static void Write(LogType aType, object aMessage)
        {
            string lText = aMessage == null ? "Null" : aMessage.ToString();
            LogReceived?.Invoke(aType, lText);
            Output?.WriteLine(aType == LogType.Log ? lText : aType + ": " + lText);
        }

        public static void Log(object aMessage) { Write(LogType.Log, aMessage); }
        public static void LogError(object aMessage) { Write(LogType.Error, aMessage); }
        public static void LogException(Exception aException) { Write(LogType.Exception, aException); }
        public static void LogFormat(string aFormat, params object[] aArgs) { Write(LogType.Log, string.Format(aFormat, aArgs)); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
        SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    /// <summary>
    /// Counts the vibrations asked for.
    /// </summary>
    public static class Handheld
    {
        public static int Vibrations { get; private set; }

        public static void Vibrate()
        {
            Vibrations++;
        }
    }

    public static class Application
    {
        /// <summary>
        /// The code's only back ends are the Android ones.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Settable here, and it defaults to a folder under the temporary path; in Unity this
        /// property is read-only and the device decides it.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string streamingAssetsPath { get; set; } = "jar:file:///android_asset";
        public static string identifier { get; set; } = "com.garrarel.jalmevia";

        /// <summary>
        /// The host sets it, as the player settings would.
        /// </summary>
        public static string version { get; set; } = "";
        /// <summary>
        /// These are fixed here: false, and true on the next line. In Unity they report whether the
        /// code runs inside the editor and whether play mode is on.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Stand-in only: every URL the game asked to open.
        /// </summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Unity hands the URL to the system to open; here it is only added to the list.
        /// </summary>
        public static void OpenURL(string aUrl)
        {
            OpenedUrls.Add(aUrl);
        }
    }

    public static class SystemInfo
    {
        public static string deviceName { get; set; } = "Stand-in phone";
        public static string operatingSystem { get; set; } = "Android OS 12 / API-31";
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public class LocationService
    {
        public bool isEnabledByUser { get; set; } = true;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> mKeysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static LocationService location { get; } = new LocationService();

        /// <summary>
        /// Stand-in only: the key counts as pressed during the next frame (the host's back key).
        /// </summary>
        public static void PressKey(KeyCode aKey)
        {
            mKeysDown.Add(aKey);
        }

        public static bool GetKeyDown(KeyCode aKey)
        {
            return mKeysDown.Contains(aKey);
        }

        /// <summary>
        /// This always returns false here, whatever the button; Unity reports whether that button
        /// went down this frame.
        /// </summary>
        public static bool GetMouseButtonDown(int aButton)
        {
            return false;
        }

        internal static void EndFrame()
        {
            mKeysDown.Clear();
        }
    }

    public struct Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
    }

    public static class Random
    {
        static readonly System.Random mRandom = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so the maximum is never returned here, while Unity's float
        /// Range includes both ends.
        /// </summary>
        public static float Range(float aMin, float aMax) { return aMin + (float)mRandom.NextDouble() * (aMax - aMin); }

        /// <summary>
        /// The maximum is excluded, as in Unity.
        /// </summary>
        public static int Range(int aMin, int aMax) { return aMax <= aMin ? aMin : mRandom.Next(aMin, aMax); }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float aX, float aY) { x = aX; y = aY; }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")"; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float aX, float aY, float aZ) { x = aX; y = aY; z = aZ; }
        public Vector3(float aX, float aY) : this(aX, aY, 0) { }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")"; }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float aR, float aG, float aB, float aA = 1f) { r = aR; g = aG; b = aB; a = aA; }

        public static Color clear { get { return new Color(0, 0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float aX, float aY, float aWidth, float aHeight)
        {
            x = aX;
            y = aY;
            width = aWidth;
            height = aHeight;
        }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public override string ToString() { return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")"; }
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }

        public RectOffset(int aLeft, int aRight, int aTop, int aBottom)
        {
            left = aLeft;
            right = aRight;
            top = aTop;
            bottom = aBottom;
        }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's asset factory. The host fills the asset and then calls OnAfterDeserialize where the
        /// asset takes serialization callbacks, as a load would.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable message is sent to the new asset here, unlike Unity, which
            // sends both on creation.
            var lAsset = (T)Activator.CreateInstance(typeof(T), true);
            lAsset.name = typeof(T).Name;
            return lAsset;
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
    }

    /// <summary>
    /// A blank placeholder: the art is not here.
    /// </summary>
    public sealed class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string aName) { name = aName; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Stand-in only: the assets by path, which the host fills (blank placeholders for art).
        /// </summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        /// <summary>
        /// A path not in the dictionary gives a null asset. The request is done at once, where
        /// Unity finishes an async load in a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string aPath)
        {
            Assets.TryGetValue(aPath, out Object lAsset);
            return new ResourceRequest { asset = lAsset, isDone = true };
        }

        /// <summary>
        /// Nothing is unloaded here and the operation is done at once; Unity frees unreferenced
        /// assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        static readonly Dictionary<string, Action> mBuilders = new Dictionary<string, Action>();
        static readonly List<(string Name, LoadSceneMode Mode, AsyncOperation Operation)> mPending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static readonly List<string> mLoaded = new List<string>();
        static string mBuilding;

        /// <summary>
        /// The scene a new root object belongs to: the one being built, else the active one.
        /// </summary>
        internal static string CurrentScene
        {
            get { return mBuilding ?? mLoaded.FirstOrDefault(); }
        }

        /// <summary>
        /// Stand-in only: what the scene of that name holds is made by this builder.
        /// </summary>
        public static void RegisterBuilder(string aSceneName, Action aBuilder)
        {
            mBuilders[aSceneName] = aBuilder;
        }

        public static void LoadScene(string aSceneName, LoadSceneMode aMode = LoadSceneMode.Single)
        {
            // The scene is built at once here, before LoadScene returns; Unity loads it in the
            // next frame.
            Load(aSceneName, aMode);
        }

        /// <summary>
        /// The scene is built during the next frame; the operation is done after it.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string aSceneName, LoadSceneMode aMode = LoadSceneMode.Single)
        {
            var lOperation = new AsyncOperation();
            mPending.Add((aSceneName, aMode, lOperation));
            return lOperation;
        }

        public static AsyncOperation UnloadSceneAsync(string aSceneName)
        {
            // The objects are destroyed and the operation is done at once, unlike Unity's
            // asynchronous unload.
            Unload(aSceneName);
            return new AsyncOperation { isDone = true };
        }

        internal static void RunPendingLoads()
        {
            foreach (var lLoad in mPending.ToArray())
            {
                mPending.Remove(lLoad);
                Load(lLoad.Name, lLoad.Mode);
                lLoad.Operation.isDone = true;
            }
        }

        internal static void Reset()
        {
            mPending.Clear();
            mLoaded.Clear();
            mBuilding = null;
        }

        static void Load(string aSceneName, LoadSceneMode aMode)
        {
            // A scene with no builder throws here; Unity only logs an error for a scene missing
            // from the build and carries on.
            if (!mBuilders.TryGetValue(aSceneName, out Action lBuilder))
                throw new ArgumentException("Scene '" + aSceneName + "' couldn't be loaded: no builder is registered for it");
            if (aMode == LoadSceneMode.Single)
            {
                foreach (string lScene in mLoaded.ToArray())
                    Unload(lScene);
            }
            mLoaded.Add(aSceneName);
            mBuilding = aSceneName;
            try
            {
                lBuilder();
            }
            finally
            {
                mBuilding = null;
            }
        }

        static void Unload(string aSceneName)
        {
            mLoaded.Remove(aSceneName);
            foreach (GameObject lObject in Engine.Objects.ToArray())
            {
                if (lObject.transform.parent == null && lObject.mScene == aSceneName)
                    Object.Destroy(lObject);
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsNotNull<T>(T aValue) where T : class
        {
            if (aValue == null)
                Debug.LogError("Assertion failed. Value was Null");
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string aOldName) { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public void Dispose() { }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    /// <summary>
    /// There is no network here: a file URL (or a plain path) is read from the disk, anything else
    /// fails as a network error. As in Unity, a request is done in the next frame at the soonest.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        readonly string mUrl;

        UnityWebRequest(string aUrl)
        {
            mUrl = aUrl;
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string aUrl)
        {
            return new UnityWebRequest(aUrl);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var lUri = new Uri(mUrl, UriKind.RelativeOrAbsolute);
                if (lUri.IsAbsoluteUri && !lUri.IsFile)
                    throw new IOException("Cannot resolve destination host");
                string lPath = lUri.IsAbsoluteUri ? lUri.LocalPath : mUrl;
                if (File.Exists(lPath))
                {
                    downloadHandler.data = File.ReadAllBytes(lPath);
                    responseCode = 200;
                }
                else
                {
                    isHttpError = true;
                    responseCode = 404;
                    error = "HTTP/1.1 404 Not Found";
                }
            }
            catch (Exception lException)
            {
                isNetworkError = true;
                error = lException.Message;
            }
            return new UnityWebRequestAsyncOperation { mDoneAtFrame = Engine.FrameCount + 1 };
        }

        public void Dispose() { }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Fills what Unity would serialize (public fields and [SerializeField] ones) from JSON.
    /// </summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string aJson)
        {
            object lObject = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(T));
            typeof(T).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(lObject, null);
            FromJsonOverwrite(aJson, lObject);
            return (T)lObject;
        }

        public static void FromJsonOverwrite(string aJson, object aObjectToOverwrite)
        {
            using (var lDocument = System.Text.Json.JsonDocument.Parse(aJson))
            {
                foreach (System.Text.Json.JsonProperty lProperty in lDocument.RootElement.EnumerateObject())
                {
                    System.Reflection.FieldInfo lField = null;
                    for (Type lType = aObjectToOverwrite.GetType(); lType != null && lField == null; lType = lType.BaseType)
                        lField = lType.GetField(lProperty.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                    if (lField != null && (lField.IsPublic || lField.IsDefined(typeof(SerializeField), true)))
                        lField.SetValue(aObjectToOverwrite, System.Text.Json.JsonSerializer.Deserialize(lProperty.Value, lField.FieldType, new System.Text.Json.JsonSerializerOptions { IncludeFields = true }));
                }
            }
        }
    }
}
