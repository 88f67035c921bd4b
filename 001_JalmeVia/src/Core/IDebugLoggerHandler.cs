using System;

namespace Core
{
    //----------------------------------------------------------------------

    public interface IDebugLoggerHandler
    {
        //----------------------------------------------------------------------
        void OnLog(String aMessage, DebugLogger.ELogLevel aLogLevel);
    };
}
