// Stand-in for the Treasure Data Unity SDK (Td.TreasureData, SimpleTDClient): each event is appended,
// with its fields, as one JSON line to analytics.jsonl in the data folder; an upload always succeeds
// and is a line {"#upload":true} there.
// No server. Compiled into the game's assembly, as the SDK's scripts are, since it takes the game's
// OnSuccess and OnError delegates.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Td
{
    public class SimpleTDClient
    {
        public static SimpleTDClient Create(bool aDevelopmentMode)
        {
            return new SimpleTDClient();
        }
    }

    public class TreasureData
    {
        private const string EVENTS_FILE = "analytics.jsonl";
        private const string FIRST_RUN_FILE = "analytics.installed";

        public TreasureData(string aApiKey)
        {
        }

        public static void EnableLogging() { }
        public static void InitializeApiKey(string aApiKey) { }
        public static void InitializeDefaultDatabase(string aDatabase) { }
        public static void InitializeEncryptionKey(string aKey) { }
        public static void StartGlobalSession() { }
        public static void EndGlobalSession() { }

        public void DisableAppLifecycleEvent() { }
        public void SetSimpleTDClient(SimpleTDClient aClient) { }
        public void EnableAutoAppendRecordUUID() { }
        public void EnableAutoAppendUniqId() { }
        public void EnableAutoAppendAppInformation() { }
        public void EnableAutoAppendModelInformation() { }
        public void EnableAutoAppendLocaleInformation() { }
        public void EnableServerSideUploadTimestamp() { }

        /// <summary>
        /// True until ClearFirstRun is called on this data folder.
        /// </summary>
        public bool IsFirstRun()
        {
            return !File.Exists(Path.Combine(Application.persistentDataPath, FIRST_RUN_FILE));
        }

        public void ClearFirstRun()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FIRST_RUN_FILE), "");
        }

        public bool AddEvent(string aTable, string aKey, object aValue, OnSuccess aOnSuccess, OnError aOnError)
        {
            return AddEvent(aTable, new Dictionary<string, object> { { aKey, aValue } }, aOnSuccess, aOnError);
        }

        /// <summary>
        /// The event's line holds the table and the fields.
        /// </summary>
        public bool AddEvent(string aTable, Dictionary<string, object> aRecord, OnSuccess aOnSuccess, OnError aOnError)
        {
            var lLine = new Dictionary<string, object>(aRecord) { ["#table"] = aTable };
            File.AppendAllText(Path.Combine(Application.persistentDataPath, EVENTS_FILE), JsonSerializer.Serialize(lLine) + "\n");
            aOnSuccess?.Invoke();
            return true;
        }

        public void UploadEvents()
        {
            UploadEvents(null, null);
        }

        public void UploadEvents(OnSuccess aOnSuccess, OnError aOnError)
        {
            File.AppendAllText(Path.Combine(Application.persistentDataPath, EVENTS_FILE), "{\"#upload\":true}\n");
            aOnSuccess?.Invoke();
        }
    }
}
