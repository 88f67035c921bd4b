/*
 * Collects what a run of an external process produced. Output and error text are appended as they
 * arrive, and the exit code and error flag are set once the process ends.
 */
namespace GarraRel.Utilities
{
    public class ProcessResult
    {
        #region Constructors
        public ProcessResult()
        {
            ExitCode = 0;
            Output = string.Empty;
            Error = string.Empty;
            HasError = false;
        }

        #endregion

        #region Properties
        public int ExitCode { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }
        public bool HasError { get; private set; }
        #endregion

        #region Implementation
        /// <summary>
        /// Called after all text has been added. The caller decides HasError, so an exit code of
        /// zero does not clear it here.
        /// </summary>
        public void OnProcessCompleted(int exitCode, bool hasError)
        {
            ExitCode = exitCode;
            HasError = hasError;
        }

        public void AddOutputString(string stringToAdd)
        {
            // Each call builds a new concatenated string, so text keeps its arrival order and no
            // separator is added here.
            Output = Output + stringToAdd;
        }

        public void AddErrorString(string stringToAdd)
        {
            Error = Error + stringToAdd;
        }
        #endregion
    }
}
