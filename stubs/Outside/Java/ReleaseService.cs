// Stand-in for the Java side of the MCPP release plug-in (its UnityBridge over the gRPC release
// service): releases are read from a local folder instead of a server. Not Java, no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Outside.Java
{
    [JavaClass("com.grpc.library.mcpp.calvirel.mccp_grpc_android_sdk.unity.UnityBridge")]
    public class ReleaseService
    {
        /// <summary>
        /// The signature object the plug-in hands over, its bytes in a field named Buffer.
        /// </summary>
        public sealed class Signature
        {
            public byte[] Buffer;
        }

        /// <summary>
        /// The folder of release files (the setting JALMEVIA_RELEASES unless the host sets it). A
        /// release file, NAME.release, holds key=value lines: channel, version, signingKey,
        /// signature (base 64), released (true or false), payload (a file in the folder), checksum.
        /// </summary>
        public static string ReleaseFolder = Environment.GetEnvironmentVariable("JALMEVIA_RELEASES");

        private readonly AndroidJavaProxy mCallbacks;

        public ReleaseService(UnityPlayer.Activity aActivity, AndroidJavaProxy aCallbacks)
        {
            mCallbacks = aCallbacks;
        }

        /// <summary>
        /// Answers with the newest release of the channel above the current version; without one,
        /// it does not answer. The host and port name no server here.
        /// </summary>
        public void GetNextReleaseInfo(string aHost, string aPort, string aChannel, string aCurrentVersion)
        {
            if (string.IsNullOrEmpty(ReleaseFolder) || !Directory.Exists(ReleaseFolder))
                return;
            Version lCurrent = ParseVersion(aCurrentVersion);
            Dictionary<string, string> lNewest = Directory.GetFiles(ReleaseFolder, "*.release")
                .Select(ReadRelease)
                .Where(r => r.GetValueOrDefault("channel") == aChannel && ParseVersion(r.GetValueOrDefault("version")) > lCurrent)
                .OrderByDescending(r => ParseVersion(r["version"]))
                .FirstOrDefault();
            if (lNewest == null)
                return;
            string lPayload = lNewest.GetValueOrDefault("payload");
            mCallbacks.Invoke("DidReceiveReleaseInfoCallback", new object[]
            {
                lPayload == null ? null : new Uri(Path.GetFullPath(Path.Combine(ReleaseFolder, lPayload))).AbsoluteUri,
                Value(lNewest, "signingKey"),
                new Signature { Buffer = Value(lNewest, "signature") == null ? null : Convert.FromBase64String(lNewest["signature"]) },
                lNewest["version"],
                lNewest.GetValueOrDefault("checksum") ?? "",
                lNewest.GetValueOrDefault("released") == "true",
                File.GetLastWriteTimeUtc(Path.Combine(ReleaseFolder, lNewest["file"])).Ticks,
            });
        }

        /// <summary>
        /// A value that is missing or empty is none.
        /// </summary>
        private static string Value(Dictionary<string, string> aRelease, string aKey)
        {
            string lValue = aRelease.GetValueOrDefault(aKey);
            return string.IsNullOrEmpty(lValue) ? null : lValue;
        }

        private static Dictionary<string, string> ReadRelease(string aPath)
        {
            var lRelease = File.ReadAllLines(aPath).Where(l => l.Contains('='))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
            lRelease["file"] = Path.GetFileName(aPath);
            return lRelease;
        }

        /// <summary>
        /// The numbers at the start of a version ("1.2.0-test" reads as 1.2.0); none read as 0.
        /// </summary>
        private static Version ParseVersion(string aVersion)
        {
            string lNumbers = new string((aVersion ?? "").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
            return Version.TryParse(lNumbers.Contains('.') ? lNumbers : lNumbers + ".0", out Version lVersion) ? lVersion : new Version(0, 0);
        }
    }
}
