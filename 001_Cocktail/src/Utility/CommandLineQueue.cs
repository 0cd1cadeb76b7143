/*
 * Runs shell command lines one at a time on a thread-pool thread and logs each command's output,
 * standard error and exit code. AddCommands splits text into lines and appends them to a shared
 * queue under s_gate. It starts a drain only when s_isProcessing moves from 0 to 1, so at most one
 * drain loop runs at a time. A drain stops at the first command that cannot be started and
 * discards everything still queued. WhenIdle lets callers wait until the queue is empty and no
 * drain holds the flag.
 */
using System.Diagnostics;

namespace Cocktail.Utility
{
    /// <summary>
    /// Keeps external command execution on a background queue so the UI
    /// thread stays responsive.
    /// </summary>
    internal class CommandLineQueue
    {
        /// <summary>
        /// Pending command lines in arrival order; every read and write of it happens under s_gate.
        /// </summary>
        private static readonly Queue<string> m_commands = new();
        private static readonly object s_gate = new();

        /// <summary>
        /// 1 while a drain is scheduled or running, 0 otherwise; changed only through Interlocked,
        /// so two callers cannot both start a drain.
        /// </summary>
        private static int s_isProcessing;

        internal static void AddCommands(string commandsString)
        {
            if (commandsString is null)
            {
                return;
            }

            // Splitting on both characters covers CR, LF and CRLF endings: for "a\r\nb" the empty
            // piece between \r and \n is removed, leaving "a" and "b". Lines of only spaces
            // survive here and are skipped by ProcessCommand.
            var commandLines = commandsString.Split(
                new[] { '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries);

            lock (s_gate)
            {
                foreach (var line in commandLines)
                {
                    m_commands.Enqueue(line);
                }
            }

            // Only the caller that moves the flag from 0 to 1 starts a drain; for any other caller
            // the running drain picks up the new lines.
            if (Interlocked.CompareExchange(ref s_isProcessing, 1, 0) == 0)
            {
                StartProcessing();
            }
        }

        private static async void StartProcessing()
        {
            try
            {
                await Task.Run(DrainQueue);
            }
            catch (Exception exception)
            {
                Globals.Instance.Log.Error(
                    "Command line queue failed.",
                    exception);
            }
            finally
            {
                // The flag is cleared before the queue is rechecked, so lines enqueued after
                // DrainQueue saw an empty queue, while the flag was still 1, still get a drain.
                Interlocked.Exchange(ref s_isProcessing, 0);

                bool hasPendingCommands;

                lock (s_gate)
                {
                    hasPendingCommands = m_commands.Count > 0;
                }

                if (hasPendingCommands &&
                    Interlocked.CompareExchange(ref s_isProcessing, 1, 0) == 0)
                {
                    StartProcessing();
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms and has no timeout, so it keeps waiting for as long as commands keep
        /// arriving.
        /// </summary>
        internal static async Task WhenIdle()
        {
            while (true)
            {
                bool hasPendingCommands;

                lock (s_gate)
                {
                    hasPendingCommands =
                        m_commands.Count > 0 ||
                        Volatile.Read(ref s_isProcessing) != 0;
                }

                if (!hasPendingCommands)
                {
                    return;
                }

                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Dequeues under the lock but runs each command outside it, so AddCommands can keep
        /// enqueuing while a long command runs.
        /// </summary>
        private static void DrainQueue()
        {
            while (true)
            {
                string? command;

                lock (s_gate)
                {
                    if (m_commands.Count == 0)
                    {
                        return;
                    }

                    command = m_commands.Dequeue();
                }

                if (!ProcessCommand(command))
                {
                    break;
                }
            }

            // Reached only after a command failed to start; whatever is still queued is cleared
            // and its count logged as a warning.
            int droppedCommandCount;

            lock (s_gate)
            {
                droppedCommandCount = m_commands.Count;
                m_commands.Clear();
            }

            if (droppedCommandCount > 0)
            {
                Globals.Instance.Log.Warning(
                    $"Discarded {droppedCommandCount} queued command(s) after a command could not be started.");
            }
        }

        /// <summary>
        /// Returns false only when the process could not be started; a nonzero exit code is logged
        /// and the queue continues.
        /// </summary>
        private static bool ProcessCommand(string? command)
        {
            command = command?.Trim();

            if (string.IsNullOrWhiteSpace(command))
            {
                return true;
            }

            Globals.Instance.Log.Info(
                "Command line queue is executing: " + command);

            var result = RunCommand(command);

            if (!result.Started)
            {
                Globals.Instance.Log.Error(
                    "Failed to start command: " + command,
                    result.Failure);
                return false;
            }

            if (result.Output.Length > 0)
            {
                Globals.Instance.Log.Info(result.Output);
            }

            if (result.Error.Length > 0)
            {
                Globals.Instance.Log.Error(
                    "Command wrote to standard error: " +
                    result.Error.Trim());
            }

            if (result.ExitCode != 0)
            {
                Globals.Instance.Log.Error(
                    "Command failed with exit code " +
                    result.ExitCode + ": " + command);
            }
            else
            {
                Globals.Instance.Log.Info(
                    "Command line queue has finished executing.");
            }

            return true;
        }

        /// <summary>
        /// Runs the line through cmd.exe /c with no window and captured streams, blocking until
        /// exit; any exception, including one from Start, becomes a result with Started false.
        /// </summary>
        internal static CommandResult RunCommand(string command)
        {
            try
            {
                using var process = new Process();

                process.StartInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    Arguments = "/c " + command,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                process.Start();

                // Both streams are read asynchronously before WaitForExit so neither pipe can fill
                // and stall the child.
                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();
                process.WaitForExit();

                return new CommandResult(process.ExitCode, outputTask.Result, errorTask.Result);
            }
            catch (Exception exception)
            {
                return CommandResult.Failed(exception);
            }
        }
    }

    /// <summary>
    /// Started tells which constructor built it; ExitCode means something only when Started is true
    /// and Failure only when false. Output and Error are never null.
    /// </summary>
    internal sealed class CommandResult
    {
        internal CommandResult(int exitCode, string output, string error)
        {
            Started = true;
            ExitCode = exitCode;
            Output = output ?? string.Empty;
            Error = error ?? string.Empty;
        }

        private CommandResult(Exception failure)
        {
            Started = false;
            Failure = failure;
            Output = string.Empty;
            Error = string.Empty;
        }

        internal static CommandResult Failed(Exception failure)
        {
            return new CommandResult(failure);
        }

        internal bool Started { get; }

        internal int ExitCode { get; }

        internal string Output { get; }

        internal string Error { get; }

        internal Exception? Failure { get; }
    }
}
