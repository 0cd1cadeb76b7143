/*
 * Records Error, Warning and Info messages in two places: an observable list for display and an
 * appended text file. Each message is queued to the WPF dispatcher, where WriteOutput merges it
 * into any earlier entry with the same text and type. It is also written to the file at once,
 * where WriteOutputToFile cuts long runs of identical lines short. FilteredOutput shows the list
 * through the three Show flags, and the static Current holds the instance that other code logs to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Velmetix.Core {
    public class Log : Base {
        /// <summary>
        /// One displayed entry: text and type are fixed, and Count grows each time WriteOutput sees
        /// the same pair again.
        /// </summary>
        public class LogMessage {
            private string text;
            public string Text => text;
            private void SetText(string val) {
                text = val;
            }

            private MessageType type;
            public MessageType Type => type;
            private void SetType(MessageType val) {
                type = val;
            }

            private int count;
            public int Count {
                get => count;
                internal set => count = value;
            }


            public LogMessage(string text, MessageType messageType) {
                this.SetText(text);
                this.SetType(messageType);

                Count = 1;
            }
        }

        #region Events

        /// <summary>
        /// LogMessage raises no change notifications, and a repeat does not change the collection,
        /// so this event is the only report of a Count increase.
        /// </summary>
        public event EventHandler<LogMessage> MessageUpdated;
        #endregion

        #region Instance
        private static Log instance;
        /// <summary>
        /// Null until assigned; the callers shown use Log.Current?. so that messages are dropped
        /// when there is no log.
        /// </summary>
        public static Log Current {
            get => instance;
            set {
                instance = value;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Serializes access to the repeat-tracking fields of WriteOutputToFile across threads.
        /// </summary>
        private readonly object fileLock = new object();
        #endregion


        #region Properties
        private String fileName;
        public String FileName {
            get => fileName;
            private set {
                fileName = value;
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<LogMessage> output = new System.Collections.ObjectModel.ObservableCollection<LogMessage>();
        public System.Collections.ObjectModel.ObservableCollection<LogMessage> Output {
            get => output;
            protected set {
                output = value;
                OnPropertyChanged("Output");
            }
        }

        private ListCollectionView filteredOutput;
        public ListCollectionView FilteredOutput {
            get {
                if (filteredOutput == null) {
                    // Built on first read over Output with OutputFilter, so the Show flags decide
                    // which entries appear.
                    filteredOutput = new ListCollectionView(Output) {
                        Filter = OutputFilter
                    };
                }

                return filteredOutput;
            }

            set {
                filteredOutput = value;
                OnPropertyChanged("FilteredOutput");
            }
        }

        private bool showErrors;
        public bool ShowErrors {
            get => showErrors;
            set {
                showErrors = value;
                // Uses the field, so setting the flags in the constructor neither creates the view
                // nor fails; once the view exists, it re-filters.
                filteredOutput?.Refresh();
                OnPropertyChanged("ShowErrors");
            }
        }

        private bool showWarnings;
        public bool ShowWarnings {
            get => showWarnings;
            set {
                showWarnings = value;
                filteredOutput?.Refresh();
                OnPropertyChanged("ShowWarnings");
            }
        }

        private bool showInfo;
        public bool ShowInfo {
            get => showInfo;
            set {
                showInfo = value;
                filteredOutput?.Refresh();
                OnPropertyChanged("ShowInfo");
            }
        }

        private int errorCount;
        public int ErrorCount {
            get => errorCount;
            private set {
                errorCount = value;
                OnPropertyChanged("ErrorCount");
            }
        }

        private int warningCount;
        public int WarningCount {
            get => warningCount;
            private set {
                warningCount = value;
                OnPropertyChanged("WarningCount");
            }
        }

        private int infoCount;
        public int InfoCount {
            get => infoCount;
            private set {
                infoCount = value;
                OnPropertyChanged("InfoCount");
            }
        }
        #endregion


        #region Construction
        public Log(string fileName) {
            FileName = fileName;

            // Clear the file
            using (StreamWriter outputFile = System.IO.File.CreateText(FileName)) {
                outputFile.WriteLine("Velmetix log file");
            }

            ShowErrors = true;
            ShowWarnings = true;
            ShowInfo = true;
            FileName = fileName;
        }
        #endregion


        #region Methods
        public void ClearAll() {
            InfoCount = 0;
            WarningCount = 0;
            ErrorCount = 0;

            // The lookup is cleared along with Output; otherwise a repeat of a cleared message
            // would raise the count of an entry no longer shown instead of adding a new one.
            messageLookup.Clear();

            Output.Clear();
        }

        protected bool OutputFilter(object item) {
            // A message passes only when the Show flag for its type is on.
            LogMessage message = item as LogMessage;

            if ((ShowErrors && message.Type == MessageType.Error) ||
                (ShowWarnings && message.Type == MessageType.Warning) ||
                (ShowInfo && message.Type == MessageType.Info)) {
                return true;
            }

            return false;
        }
        #endregion


        #region Messaging
        /// <summary>
        /// Add an error message to the global log.
        /// </summary>
        /// <param name="messageText">Message text to be displayed</param>
        public void Error(string messageText) {
            // The screen entry is added later on the dispatcher, while the file line is written
            // now, on the caller's thread.
            AddMessage(messageText, MessageType.Error);
            WriteOutputToFile(messageText, MessageType.Error);
        }

        /// <summary>
        /// Add an error message to the global log, including the exception type and message; the log file
        /// also receives the stack traces.
        /// </summary>
        /// <param name="messageText">Message text to be displayed</param>
        /// <param name="e">The exception the failure came from</param>
        public void Error(string messageText, Exception e) {
            // Example: "Save failed" with an IOException "Disk full" shows "Save failed
            // IOException: Disk full". The file line adds the stack traces after it.
            string detailed = FormatMessageWithException(messageText, e);

            AddMessage(detailed, MessageType.Error);
            WriteOutputToFile(detailed + FormatException(e), MessageType.Error);
        }

        /// <summary>
        /// Add a warning to the global log
        /// </summary>
        /// <param name="messageText">Message text to be displayed</param>
        public void Warning(string messageText) {
            AddMessage(messageText, MessageType.Warning);
            WriteOutputToFile(messageText, MessageType.Warning);
        }

        /// <summary>
        /// Add an info message to the global log
        /// </summary>
        /// <param name="messageText">Message text to be displayed</param>
        public void Info(string messageText) {
            AddMessage(messageText, MessageType.Info);
            WriteOutputToFile(messageText, MessageType.Info);
        }

        private static string FormatMessageWithException(string messageText, Exception e) {
            if (e == null)
                return messageText;

            // A null or empty text leaves only "Type: message", with the short type name.
            return (string.IsNullOrEmpty(messageText) ? string.Empty : messageText + " ") + e.GetType().Name + ": " + e.Message;
        }

        /// <summary>
        /// Walks an exception and its inner chain, writing each inner level's type and message and every stack trace.
        /// Empty when there is nothing to report.
        /// </summary>
        private static string FormatException(Exception exception) {
            if (exception == null)
                return string.Empty;

            StringBuilder chain = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException) {
                // The outer exception's type and message are already in the caller's text, so only
                // inner levels get an "Inner exception" line, with full type names.
                if (current != exception)
                    chain.AppendLine("Inner exception: " + current.GetType().FullName + ": " + current.Message);

                if (!string.IsNullOrEmpty(current.StackTrace))
                    chain.AppendLine(current.StackTrace);
            }

            // The leading newline starts the chain below the message line, and TrimEnd drops the
            // last newline. An exception that was never thrown and has no inner exceptions yields
            // empty.
            return chain.Length > 0 ? Environment.NewLine + chain.ToString().TrimEnd() : string.Empty;
        }

        private void AddMessage(string messageText, MessageType messageType) {
            // Queued with BeginInvoke so that Output changes on the UI thread. Without a running
            // Application no entry is shown, though callers still write the file.
            Application.Current?.Dispatcher.BeginInvoke(() => {
                WriteOutput(messageText, messageType);
            });
        }

        protected void WriteOutput(string text, MessageType messageType) {
            // Repeats are matched against the whole history: Warning "x", Info "y", Warning "x"
            // leaves two entries, with x counted twice.
            if (messageLookup.TryGetValue((text, messageType), out LogMessage repeated)) {
                repeated.Count++;
                MessageUpdated?.Invoke(this, repeated);
                return;
            }

            LogMessage logMessage = new LogMessage(text, messageType);
            
            // Messages can be the same, so look up per type
            messageLookup[(text, messageType)] = logMessage;

            Output.Add(logMessage);
        }

        /// <summary>
        /// Maps each text and type pair to its displayed entry; used only by WriteOutput and
        /// ClearAll.
        /// </summary>
        private readonly Dictionary<(string, MessageType), LogMessage> messageLookup = new Dictionary<(string, MessageType), LogMessage>();

        /// <summary>
        /// Track the current run of consecutive identical file lines; a different text or type
        /// starts a new run.
        /// </summary>
        private string lastLoggedMessage;
        private MessageType lastLoggedMessageType;
        private int lastLoggedMessageCount;
        protected void WriteOutputToFile(string text, MessageType messageType) {
            lock (fileLock) {
                if (text == lastLoggedMessage && messageType == lastLoggedMessageType) {
                    lastLoggedMessageCount++;
                    if (lastLoggedMessageCount == 20)
                        DoWriteToFile("   ... (to be continued)", messageType);

                    if (lastLoggedMessageCount >= 20)
                        return;
                } else {
                    if (lastLoggedMessageCount >= 20) 
                        DoWriteToFile("   ... (" + lastLoggedMessageCount.ToString() + " similar messages not shown)", lastLoggedMessageType);
                    
                    lastLoggedMessage = text;
                    lastLoggedMessageType = messageType;
                    lastLoggedMessageCount = 1;
                }
            }

            DoWriteToFile(text, messageType);
        }

        private void DoWriteToFile(string text, MessageType messageType) {
            try {
                // The file is opened and closed for each line, and each line is prefixed with the
                // type name, as in "Warning: text".
                using (StreamWriter outputFile = File.AppendText(FileName)) {
                    outputFile.WriteLine(messageType.ToString() + ": " + text);
                }
            } catch (Exception e) {
                // A write failure is reported on screen only, not back into the file.
                this.AddMessage("Failed to write log to file: " + e.Message, MessageType.Error);
            }
        }

        public enum MessageType {
            Info,
            Warning,
            Error
        }
        #endregion
    }
}
