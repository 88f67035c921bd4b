using System.Collections.Generic;

namespace Td
{

    /// <summary>
    /// Callback with no arguments, raised when an add or an upload succeeds.
    /// </summary>
    public delegate void OnSuccess();
    /// <summary>
    /// Callback raised on failure; errorCode and detail describe why the add or upload failed.
    /// </summary>
    public delegate void OnError( string errorCode, string detail );

    //
    // Interface of TreasureData.
    // 
    public interface ITreasureData 
    {
	    //
	    // Getter / Setter of default database name.
	    // 
	    string DefaultDatabase {
		    // This is the database used by the AddEvent overloads that take no database name.
		    get;
		    set;
	    }

	    //
	    // 	Getter / Setter of defalut table name.
	    // 
	    string DefaultTable {
		    get;
		    set;
	    }

	    //
	    // Set Simple iOS API.
	    // iOS only.
	    // 
	    void SetSimpleTDClient( SimpleTDClient simpleTDClient );

	    //
	    // Enable the option to append uniq id automatically to every events.
	    // 
	    void EnableAutoAppendUniqId();

	    //
	    // Enable the option to append model information automatically to every events.
	    // 
	    void EnableAutoAppendModelInformation();

	    //
	    // Enable the option to append application information automatically to every events.
	    // 
	    void EnableAutoAppendAppInformation();

	    //
	    // Enable the option to append locale information automatically to every events.
	    // 
	    void EnableAutoAppendLocaleInformation();

	    //
	    // Enable the option to append a random uuid automatically to every events.
	    // 
	    void EnableAutoAppendRecordUUID();

	    //
	    // Enable the option to append a random uuid automatically to every events.
	    // 
	    void EnableAutoAppendRecordUUID(string v);

	    //
	    // Enable the option to send timestamps to server.
	    // 
	    void EnableServerSideUploadTimestamp();

	    //
	    // Enable the option to send timestamps to server.
	    //
	    void EnableServerSideUploadTimestamp(string v);

	    //
	    // Enable the option to retry uploading when it failed.
	    // 
	    void EnableRetryUploading();

	    //
	    // Disable the option to append unique id automatically to every events.
	    // 
	    void DisableAutoAppendUniqId();

	    //
	    // Disable the option to append model information automatically to every events.
	    // 
	    void DisableAutoAppendModelInformation(); 

	    //
	    // Disable the option to append application information automatically to every events.
	    // 
	    void DisableAutoAppendAppInformation();

	    //
	    // Disable the option to append locale information automatically to every events.
	    // 
	    void DisableAutoAppendLocaleInformation();

	    //
	    // Disable the option to append a random uuid automatically to every events.
	    // 
	    void DisableAutoAppendRecordUUID();

	    //
	    // Disable the option to send timestamps to server.
	    // 
	    void DisableServerSideUploadTimestamp();

	    //
	    // Disable the option to retry uploading when it failed.
	    // 
	    void DisableRetryUploading();

	    //
	    // Start session.
	    // <param name="v">Sesstion Name.</param>
	    // 
	    void StartSession(string v);

	    //
	    // End session.
	    // <param name="v">Session Name.</param>
	    // 
	    void EndSession(string v);

	    //
	    // Whether to generate App Custom Events.
	    // 
	    void EnableCustomEvent();

	    //
	    // Whether not to generate App Custom Events.
	    // 
	    void DisableCustomEvent();

	    //
	    // Wether to generate App Custom Events or not.
	    // 
	    // <returns><c>true</c> if this instance is enable custom event; otherwise, <c>false</c>.</returns>
	    bool IsCustomEventEnabled();

	    //
	    // Whether to generate App Lifecycle Events.
	    // 
	    void EnableAppLifecycleEvent();

	    //
	    // 	Whether not to generate App Lifecycle Events.
	    // 
	    void DisableAppLifecycleEvent();

	    //
	    // Whether to generate App Lifecycle Events or not.
	    // 
	    // <returns><c>true</c> if this instance is app lifecycle event enabled; otherwise, <c>false</c>.</returns>
	    bool IsAppLifecycleEventEnabled();

	    //
	    // Clean uniq ID.
	    // 
	    void ResetUniqId();

	    //
	    // Record an event with a simple key-value pair to a table.
	    // 
	    // <param name="table">Table name.</param>
	    // <param name="key">Key name.</param>
	    // <param name="val">Value.</param>
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    bool AddEvent(string table, string key, object val);

	    //
	    // Record an event with a simple key-value pair to a table.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="table">Table name.</param>
	    // <param name="key">Key name.</param>
	    // <param name="val">Value.</param>
	    // <param name="onSuccess">On success.</param>
	    // <param name="onError">On error.</param>
	    bool AddEvent( string table, string key, object val, OnSuccess onSuccess, OnError onError );

	    //
	    // Record an event with a key-value model to a table.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="table">Table name.</param>
	    // <param name="obj">Key-value model.</param>
	    bool AddEvent(string table, Dictionary<string, object> obj);

	    //
	    // Record an event with a key-value model to a table.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="table">Table name.</param>
	    // <param name="obj">Key-value model.</param>
	    // <param name="onSuccess">On success.</param>
	    // <param name="onError">On error.</param>
	    bool AddEvent( string table, Dictionary<string, object> obj, OnSuccess onSuccess, OnError onError );

	    //
	    // Record an event with a simple key-value pair to a table.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="database">Database name.</param>
	    // <param name="table">Table name.</param>
	    // <param name="key">Key name.</param>
	    // <param name="val">Value.</param>
	    bool AddEvent(string database, string table, string key, object val);

	    //
	    // Record an event with a simple key-value pair to a table.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="database">Database name.</param>
	    // <param name="table">Table name.</param>
	    // <param name="key">Key name.</param>
	    // <param name="val">Value.</param>
	    // <param name="onSuccess">On success.</param>
	    // <param name="onError">On error.</param>
	    bool AddEvent( string database, string table, string key, object val, OnSuccess onSuccess, OnError onError );

	    //
	    // Record an event with a key-value model to a database & table.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="database">Database name.</param>
	    // <param name="table">Table name.</param>
	    // <param name="events">Key-value model.</param>
	    bool AddEvent(string database, string table, Dictionary<string, object> events);

	    //
	    // Add Event.
	    // 
	    // <returns><c>true</c>, if event was added, <c>false</c> otherwise.</returns>
	    // <param name="database">Database name.</param>
	    // <param name="table">Table name.</param>
	    // <param name="events">Key-value model.</param>
	    // <param name="onSuccess">On success.</param>
	    // <param name="onError">On error.</param>
	    bool AddEvent( string database, string table, Dictionary<string, object> events, OnSuccess onSuccess, OnError onError );

	    //
	    // Upload Events.
	    // 
	    void UploadEvents();
	    
	    //
	    // Upload Events.
	    // 
	    // <param name="onSuccess">On success.</param>
	    // <param name="onError">On error.</param>
	    void UploadEvents( OnSuccess onSuccess, OnError onError );
    }
}
