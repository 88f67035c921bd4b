using UnityEngine;


namespace MCPP
{
    public class AndroidPlugin : MonoBehaviour
    {
        static AndroidJavaClass activity;
        static AndroidJavaObject activityContext = null;
        static AndroidJavaObject grpcUnityBridge;
        static string GRPC_SDK_UNITY_BRIDGE = "com.grpc.library.mcpp.calvirel.mccp_grpc_android_sdk.unity.UnityBridge";
        static AndroidGrpcSdkPluginCallback androidGrpcSdkPluginCallback;

        /// <summary>
        /// Does anything only on Android. It must run before GetNextReleaseInfo, because
        /// grpcUnityBridge stays null until the bridge is built with the activity and the callback
        /// proxy.
        /// </summary>
        public static void Config() {
            if(Application.platform == RuntimePlatform.Android){
                activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                activityContext = activity.GetStatic<AndroidJavaObject>("currentActivity");
                androidGrpcSdkPluginCallback  = new AndroidGrpcSdkPluginCallback();
                grpcUnityBridge = new AndroidJavaObject(GRPC_SDK_UNITY_BRIDGE, activityContext, androidGrpcSdkPluginCallback);
            }
        }

        public static void GetNextReleaseInfo(string host, string port, string channel, string currentVersion) {
            // On other platforms the request is dropped, so OnReceiveReleaseInfo never fires.
            if(Application.platform == RuntimePlatform.Android){
                grpcUnityBridge.Call("GetNextReleaseInfo", host, port, channel, currentVersion);
            }
        }
    }

    internal class AndroidGrpcSdkPluginCallback : AndroidJavaProxy
    {
        public AndroidGrpcSdkPluginCallback() : base("com.grpc.library.mcpp.calvirel.mccp_grpc_android_sdk.unity.UnityCallbacks") {}

        /// <summary>
        /// The Java side calls this through the proxy. The result goes to MCPPKit, which queues it
        /// for the main thread instead of raising the event here.
        /// </summary>
        public void DidReceiveReleaseInfoCallback(
            string payloadURL,
            string signingKey,
            AndroidJavaObject signature,
            string version,
            string checksum,
            bool released,
            long releasedAt
        )
        {
            ReleaseInfo releaseInfo = new ReleaseInfo();
            releaseInfo.payloadURL = payloadURL;
            releaseInfo.signingKey = signingKey;
            // The signature object carries its bytes in a Java field named Buffer. They are copied
            // into a managed byte array here; a release without a signature has no Buffer.
            AndroidJavaObject signatureUnityBuffer = signature.Get<AndroidJavaObject>("Buffer");
            releaseInfo.signature = signatureUnityBuffer == null ? null : AndroidJNIHelper.ConvertFromJNIArray<byte[]>(signatureUnityBuffer.GetRawObject());
            releaseInfo.version = version;
            releaseInfo.checksum = checksum;
            releaseInfo.released = released;
            releaseInfo.releasedAt = releasedAt;

            MCPPKit.Shared.DidReceiveReleaseInfo(releaseInfo);
        }
    }
}
