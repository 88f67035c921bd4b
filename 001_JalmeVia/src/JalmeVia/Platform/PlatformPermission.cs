namespace JalmeVia.Platform
{
    public enum EPermissionRequestCode
    {
        /// <summary>
        /// Code zero is sent with the request so its result can be matched later.
        /// </summary>
        LocationAccessForScan = 0 // Permission requested on Device Settings (Software Configured into android devices ie:  Samsung Support)
    }

    public enum EPermissionRequestResult
    {
        Denied,
        Granted,
        ShowUI
    }

    public enum EPlatformPermission
    {
        None,
        Location
    }    
}
