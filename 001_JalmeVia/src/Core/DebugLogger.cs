/*
 * Severity levels, from Info to Error, passed along with each logged message.
 */
namespace Core
{
    public static class DebugLogger
    {
        public enum ELogLevel
        {
            Info,
            Warning,
            Error
        }
    }
}
