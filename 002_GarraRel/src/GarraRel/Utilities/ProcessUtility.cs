using System.Diagnostics;
using UnityEngine;
using Process = System.Diagnostics.Process;

namespace GarraRel.Utilities
{
    public class ProcessUtility
    {
        #region Data
        // Cmd metadata.
        private const string CommandFile = "cmd.exe";
        /// <summary>
        /// /C makes cmd.exe run the rest of the string as a command line and then return. cmd.exe
        /// is Windows-only, so the command-line variant is too.
        /// </summary>
        private const string CommandArgumentsHeaderFormat = "/C {0}";
        #endregion

        #region Constructors
        public ProcessUtility()
        {
        }
        #endregion

        # region Unity Process Run Methods

        /// <summary>
        /// Runs a blocking process and returns the output.
        /// Please make sure to configure your process with all correct parameters, as this method will not do any validation or argument formatting for you.
        /// </summary>
        /// <returns>Information about the process result.</returns>
        /// <param name="process">The configured with all correct parameters, as this method will not do any validation or argument formatting for you.</param>
        public static ProcessResult RunBlockingProcess(Process process, bool isVerbose = false)
        {
            ProcessResult processResult = new ProcessResult();
            bool hasError = false;

            try 
            {
                if (isVerbose)
                {
                    UnityEngine.Debug.LogFormat("Starting process: {0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments);
                }

                ExecuteProcess(process, processResult);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError("Process run error:\n" + e);
                hasError = true;
            }
            finally
            {
                // A non-zero exit code is reported as an error even when nothing threw. A process
                // that failed has no exit code to read, and keeps the result's.
                processResult.OnProcessCompleted(hasError ? processResult.ExitCode : process.ExitCode, hasError || process.ExitCode != 0); // probably the best way to check for an error when running an external process.
                if(isVerbose)
                {
                    UnityEngine.Debug.LogFormat("Process execution completed: {0} {1}\n exit code: {2}\nstd output:\n{3}\nstd error:\n{4}", process.StartInfo.FileName, process.StartInfo.Arguments, processResult.ExitCode, processResult.Output, processResult.Error);
                }
                process.Dispose();
            }

            return processResult;
        }

        /// <summary>
        /// Runs a process completely from a command line.
        /// </summary>
        /// <returns>Information about the process result.</returns>
        /// <param name="commandLineArguments">All the arguments to run the process.</param>
        public static ProcessResult RunCommandLineBlockingProcess(string commandLineArguments, string workingDirectoryPath = null, bool isVerbose = false) 
        {
            string processArguments = string.Format(CommandArgumentsHeaderFormat, commandLineArguments);
            return RunBlockingProcess(CommandFile, processArguments, workingDirectoryPath, isVerbose); 
        }

        /// <summary>
        /// Runs a blocking process and returns the output.
        /// </summary>
        /// <returns>Information about the process result.</returns>
        /// <param name="fileName">Command line tool file name (including path).</param>
        /// <param name="arguments">Arguments to call the command line tool with.</param>
        public static ProcessResult RunBlockingProcess(string fileName, string arguments, string workingDirectoryPath = null, bool isVerbose = false)
        {
            Process process = CreateProcess(fileName, arguments, workingDirectoryPath);
            return RunBlockingProcess(process, isVerbose);
        }

        public static Process CreateProcess(string fileName, string arguments, string workingDirectoryPath = null)
        {
            Process process = new Process();
            ProcessStartInfo processStartInfo = process.StartInfo;
            processStartInfo.FileName = fileName;
            processStartInfo.Arguments = arguments;
            // Redirecting the streams requires UseShellExecute to be false.
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.CreateNoWindow = true;

            // Null or empty keeps the calling process's current directory.
            if (!string.IsNullOrEmpty(workingDirectoryPath)) {
                processStartInfo.WorkingDirectory = workingDirectoryPath;
            }

            return process;
        }

        private static void ExecuteProcess(Process process, ProcessResult processResult)
        {
            process.Start();

			// Standard error is read on its own while standard output is read to its end, so a
			// child that fills either pipe is not blocked, and output that comes slowly is all
			// read; then the call waits for exit. Each line gets "\r\n" appended.
			System.Threading.Tasks.Task errorReading = System.Threading.Tasks.Task.Run(() =>
			{
				while (!process.StandardError.EndOfStream)
				{
					processResult.AddErrorString(process.StandardError.ReadLine() + "\r\n");
				}
			});

			while (!process.StandardOutput.EndOfStream)
			{
                processResult.AddOutputString(process.StandardOutput.ReadLine() + "\r\n");
			}

			errorReading.Wait();
			process.WaitForExit();
        }
        # endregion
	}
}
