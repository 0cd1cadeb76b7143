using System.IO;
using System.Runtime.InteropServices;

namespace Cocktail
{
    /// <summary>
    /// Provides a writer to the console the application was started from.
    /// </summary>
    internal static class ConsoleOutput
    {
        private const int STD_OUTPUT_HANDLE = -11;

        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", SetLastError = true)]
        private static extern nint GetStdHandle(int stdHandle);

        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        private static readonly nint InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Returns a writer to standard output, attaching to the parent process's console if the application has none.
        /// </summary>
        /// <returns>An auto-flushing writer, or <see cref="TextWriter.Null"/> if no output is available.</returns>
        public static TextWriter GetStandardOutput()
        {
            try
            {
                nint handle = GetStdHandle(STD_OUTPUT_HANDLE);
                // A process without a console has a zero or invalid standard output handle, so it
                // attaches to the parent's console; a failed attach is ignored.
                if (handle == IntPtr.Zero || handle == InvalidHandleValue)
                {
                    AttachConsole(ATTACH_PARENT_PROCESS);
                }

                // AutoFlush makes each write appear at once, without the caller having to flush.
                return new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            }
            catch
            {
                // Any failure yields a writer that discards output, so callers can always write
                // without checks.
                return TextWriter.Null;
            }
        }
    }
}
