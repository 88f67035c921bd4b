/*
 * Wraps the TreasureData SDK as a static event logger writing to one table. Initialize configures
 * the SDK once, sends a new-install event on first run and starts a global session. The event and
 * session methods do nothing until m_TreasureData is set. m_IsDirty records whether anything since
 * the last successful upload still needs sending, so UploadEvent only contacts the server when
 * needed. Every SDK call sits in a catch that discards exceptions, so a failure leaves an event
 * unrecorded instead of throwing to callers.
 */
using System;
using System.Collections.Generic;
using Td;
using UnityEngine;

namespace TD
{
    // ReSharper disable once InconsistentNaming
    public static class TDAnalytics
    {
        private const string TAG = "TDAnalytics";
        private static string m_Table;

        private static TreasureData m_TreasureData = null;
        private static object m_Lock = new object();

        // This flag is to avoid executing AddEvent and UploadEvents multiple times when player turnson or
        // cancels airplane mode right away to force an upload
        private static bool m_IsDirty = false;
        /// <summary>
        /// True once Initialize has created the SDK instance; the event and session methods check
        /// it directly or through the string AddEvent overload.
        /// </summary>
        public static bool IsInitialized { get { return m_TreasureData != null; } }

        /// <summary>
        /// The body runs only on the first call, under m_Lock, so repeated or concurrent calls
        /// create no second instance; the encryption key is applied only outside the editor and
        /// only when non-empty.
        /// </summary>
        public static void Initialize(string aAppKey, string aDefaultDatabase, string aTable, string aEncryptionKey = "")
        {
            lock (m_Lock)
            {
                if (!IsInitialized)
                {
                    try
                    {
                        TreasureData.EnableLogging();

                        TreasureData.InitializeApiKey(aAppKey);

                        TreasureData.InitializeDefaultDatabase(aDefaultDatabase);

                        if (!Application.isEditor && !String.IsNullOrEmpty(aEncryptionKey))
                        {
                            TreasureData.InitializeEncryptionKey(aEncryptionKey);
                        }

                        //Do not automatically track app open/close
                        m_TreasureData = new TreasureData(aAppKey);
                        m_TreasureData.DisableAppLifecycleEvent();

                        m_Table = aTable;

                        //Run this to test the SDK
                        if (Application.isEditor)
                        {
                            m_TreasureData.SetSimpleTDClient(SimpleTDClient.Create(true));
                        }

                        m_TreasureData.EnableAutoAppendRecordUUID();
                        m_TreasureData.EnableAutoAppendUniqId();
                        m_TreasureData.EnableAutoAppendAppInformation();
                        m_TreasureData.EnableAutoAppendModelInformation();
                        m_TreasureData.EnableAutoAppendLocaleInformation();
                        m_TreasureData.EnableServerSideUploadTimestamp();
                        // Runs after the table and auto-append options are set, so the new-install
                        // event goes to m_Table with the same appended fields as later events.
                        CheckFirstRun();

                        //Start global session
                        TreasureData.StartGlobalSession();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static void CheckFirstRun()
        {
            // The new-install event is added and uploaded at once; only OnFirstRunSuccess clears
            // the first-run flag, so the flag stays set if adding fails.
            if (m_TreasureData.IsFirstRun() && IsInitialized)
            {
                try
                {
                    //Send new installation event
                    m_TreasureData.AddEvent(m_Table, "new_install", true, OnFirstRunSuccess, OnFirstRunError);
                    m_TreasureData.UploadEvents();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Ending the session marks data as pending, so the next UploadEvent call sends what is
        /// left.
        /// </summary>
        public static void EndSession()
        {
            if (IsInitialized)
            {
                try
                {
                    TreasureData.EndGlobalSession();

                    //Needs to upload the remaining events
                    m_IsDirty = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Uploads only when something is pending; the flag clears only on upload success, so after
        /// an error the next call tries again.
        /// </summary>
        public static void UploadEvent()
        {
            if (IsInitialized && m_IsDirty)
            {
                try
                {
                    m_TreasureData.UploadEvents(OnUploadSuccess, OnUploadError);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void OnUploadSuccess()
        {
            m_IsDirty = false;
        }

        private static void OnUploadError(string aErrorCode, string aErrorMsg)
        {
        }

        /// <summary>
        /// Each TDEvents overload drops events whose TrackingEnabled is false and otherwise
        /// forwards the name to the matching string overload.
        /// </summary>
        public static void AddEvent(JalmeVia.TDEvents aEvent, IList<KeyValuePair<string, object>> aParamsList)
        {
            if (aEvent.TrackingEnabled)
            {
                AddEvent(aEvent.Name, aParamsList);
            }
        }

        public static void AddEvent(string aEventName, IList<KeyValuePair<string, object>> aParamsList)
        {
            if (IsInitialized)
            {
                try
                {
                    // Params are written after event_name using the indexer, so a param with a
                    // repeated key, including event_name, overwrites the earlier value; a null
                    // list throws inside the try and the event is dropped.
                    Dictionary<string, object> lEvent = new Dictionary<string, object>();
                    //Event name
                    lEvent["event_name"] = aEventName;

                    for (int i = 0; i < aParamsList.Count; i++)
                    {
                        lEvent[aParamsList[i].Key] = aParamsList[i].Value;
                    }

                    // Success only marks data as pending; the event reaches the server on a later
                    // UploadEvent.
                    m_TreasureData.AddEvent(m_Table, lEvent, OnEventSuccess, OnEventError);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void AddEvent(JalmeVia.TDEvents aEvent, params KeyValuePair<string, object>[] aParamsList)
        {
            if (aEvent.TrackingEnabled)
            {
                AddEvent(aEvent.Name, aParamsList);
            }
        }

        public static void AddEvent(string aEventName, params KeyValuePair<string, object>[] aParamsList)
        {
            // The cast selects the IList overload; without it the array argument would pick this
            // params overload again and recurse forever.
            AddEvent(aEventName, (IList<KeyValuePair<string, object>>)aParamsList);
        }

        public static void AddEvent(JalmeVia.TDEvents aEvent, string aKey, object aValue)
        {
            if (aEvent.TrackingEnabled)
            {
                AddEvent(aEvent.Name, aKey, aValue);
            }
        }

        public static void AddEvent(string aEvent, string aKey, object aValue)
        {
            // A single pair goes through the params overload as a one-element array.
            AddEvent(aEvent, new KeyValuePair<string, object>(aKey, aValue));
        }

        private static void OnFirstRunSuccess()
        {
            if (IsInitialized)
            {
                try
                {
                    // The first-run flag is cleared only after the event was added, so a failed
                    // attempt is not lost.
                    m_TreasureData.ClearFirstRun();

                    //Needs to upload the first run event
                    m_IsDirty = true;
                }
                catch (Exception)
                {
                }

            }
        }

        private static void OnFirstRunError(string aErrorCode, string aErrorMsg)
        {
        }

        private static void OnEventSuccess()
        {
            //Needs to upload the event
            m_IsDirty = true;
        }

        private static void OnEventError(string aErrorCode, string aErrorMsg)
        {
        }
    }

    /// <summary>
    /// Shorthand for building pairs for the params AddEvent overloads, e.g.
    /// AddEvent(TDEvents.GAME_END, EventParam.Of(key, value)).
    /// </summary>
    public static class EventParam
    {
        public static KeyValuePair<string, object> Of(string key, object value)
        {
            return new KeyValuePair<string, object>(key, value);
        }
    }
}
