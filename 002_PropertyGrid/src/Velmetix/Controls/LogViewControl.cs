using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

using Velmetix.Core;

namespace Velmetix.Controls
{
  /// <summary>
  /// Renders Log.FilteredOutput into a RichTextBox. Add notifications append lines, any other
  /// collection change rebuilds everything, and MessageUpdated rewrites the text of an existing
  /// line in place.
  /// </summary>
  public class LogViewControl : Control
  {
    private RichTextBox? _RichTextBox;
    private Paragraph? OutputTextParagraph;

    public static readonly DependencyProperty LogProperty =
      DependencyProperty.Register(
        nameof(Log),
        typeof(Log),
        typeof(LogViewControl),
        new PropertyMetadata(null, OnLogChanged));

    public static readonly DependencyProperty ErrorForegroundProperty =
      DependencyProperty.Register(nameof(ErrorForeground), typeof(Brush), typeof(LogViewControl), new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty WarningForegroundProperty =
      DependencyProperty.Register(nameof(WarningForeground), typeof(Brush), typeof(LogViewControl), new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty InfoForegroundProperty =
      DependencyProperty.Register(nameof(InfoForeground), typeof(Brush), typeof(LogViewControl), new PropertyMetadata(Brushes.Black));
    
    /// <summary>
    /// Maps each displayed message to its text Run so that MessageUpdated can patch that line. It
    /// is cleared on every rebuild, so it never points into a discarded document.
    /// </summary>
    private readonly Dictionary<Log.LogMessage, Run> _LogMessageRuns = new();

    /// <summary>
    /// Labels are all padded to nine characters, and a monospaced font keeps the message text
    /// starting in the same column.
    /// </summary>
    private static readonly FontFamily LabelFontFamily = new FontFamily("Consolas");

    static LogViewControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(LogViewControl), new FrameworkPropertyMetadata(typeof(LogViewControl)));
    }

    public LogViewControl()
    {
    }

    /// <summary>
    /// PART_ButtonClear and PART_ButtonCopy are required, because a missing one throws.
    /// PART_RichTextBoxContent is optional, but nothing renders without it. The rebuild here
    /// catches up on a Log that was set before the template existed.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Wire up the click handler for the Clear button
      (GetTemplateChild("PART_ButtonClear") as Button)!.Click += OnCommand_Clear_Clicked;

      // Wire up the Copy button
      (GetTemplateChild("PART_ButtonCopy") as Button)!.Click += OnCommand_Copy_Clicked;

      // Get the rich text box
      _RichTextBox = GetTemplateChild("PART_RichTextBoxContent") as RichTextBox;

      // And update the output displayed
      RefreshOutput();
    }

    public Log Log
    {
      get { return (Log)GetValue(LogProperty); }
      set { SetValue(LogProperty, value); }
    }

    /// <summary>
    /// Subscriptions move from the old log to the new one, so a replaced log stops driving this
    /// view. Collection events are hooked only when FilteredOutput implements
    /// INotifyCollectionChanged. Otherwise new messages appear only on a full rebuild.
    /// </summary>
    private static void OnLogChanged(DependencyObject? CallingObject, DependencyPropertyChangedEventArgs e)
    {
      var LogViewControl = (LogViewControl)CallingObject!;

      // See of the old value is not null and if so unbind
      if (e.OldValue is Log oldLog)
      {
        if (oldLog.FilteredOutput is INotifyCollectionChanged oldObList)
        {
          oldObList.CollectionChanged -= LogViewControl.OnLog_FilteredOutput_CollectionChanged;
        }
        oldLog.MessageUpdated -= LogViewControl.OnLog_MessageUpdated;
      }

      // See if the new value is not null and if so bind
      if (e.NewValue is Log newLog)
      {
        if (newLog.FilteredOutput is INotifyCollectionChanged newObList)
        {
          newObList.CollectionChanged += LogViewControl.OnLog_FilteredOutput_CollectionChanged;
        }
        newLog.MessageUpdated += LogViewControl.OnLog_MessageUpdated;
      }

      LogViewControl.RefreshOutput();
    }

    /// <summary>
    /// Gets or sets the brush to use for an error message in the post-filtered log view.
    /// </summary>
    public Brush ErrorForeground
    {
      get { return (Brush?)GetValue(ErrorForegroundProperty)!; }
      set { SetValue(ErrorForegroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the brush to use for a warning message in the post-filtered log view.
    /// </summary>
    public Brush WarningForeground
    {
      get { return (Brush?)GetValue(WarningForegroundProperty)!; }
      set { SetValue(WarningForegroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the brush to use for an informational message in the post-filtered log view.
    /// </summary>
    public Brush InfoForeground
    {
      get { return (Brush?)GetValue(InfoForegroundProperty)!; }
      set { SetValue(InfoForegroundProperty, value); }
    }

    private Brush GetBrushForLogType(Log.MessageType mt)
    {
      return mt switch
      {
        Log.MessageType.Error => ErrorForeground,
        Log.MessageType.Warning => WarningForeground,
        Log.MessageType.Info => InfoForeground,
        _ => InfoForeground,
      };
    }

    private static string GetLabelFromLogType(Log.MessageType mt)
    {
      return mt switch
      {
        Log.MessageType.Error => "Error:   ",
        Log.MessageType.Warning => "Warning: ",
        Log.MessageType.Info => "Info:    ",
        _ => "Info:    ",
      };
    }

    /// <summary>
    /// For example, Text "Disk full" with Count 3 gives "Disk full [Count=3]". A Count of 0 or 1
    /// shows the text alone.
    /// </summary>
    private static string CreateMessage(Log.LogMessage lm)
    {
      return
          lm.Count <= 1
        ? lm.Text
        : lm.Text + " [Count=" + lm.Count.ToString() + "]"
        ;
    }

    /// <summary>
    /// Rebuilds the output completely from information in <see cref="Log"/>.
    /// </summary>
    private void RefreshOutput()
    {
      // The map is cleared before the template check, so runs from an old document are dropped
      // even when nothing can be rebuilt.
      _LogMessageRuns.Clear();

      // Can't build without a target
      if (_RichTextBox == null) return;

      // Create the output paragraph
      OutputTextParagraph = new Paragraph();
      OutputTextParagraph.Margin = new Thickness(0);

      // Wrap it in a document
      var doc = new FlowDocument(OutputTextParagraph);
      // PageWidth is in device-independent units. Long lines scroll sideways instead of wrapping
      // at the control width.
      doc.PageWidth = 3000; // Allow very wide lines before wrapping

      // And set the rich text box to display it
      _RichTextBox.Document = doc;

      // See if log is defined and has output
      if (Log != null)
      {
        // Append each message
        foreach (Log.LogMessage LogMsg in Log.FilteredOutput)
        {
          AppendLogMessage(LogMsg);
        }
      }

      _RichTextBox.ScrollToEnd();
    }

    private void AppendLogMessage(Log.LogMessage LogMsg)
    {
      // A LineBreak goes only between messages, so the first message has none and there is no
      // trailing break.
      if (OutputTextParagraph!.Inlines.Count > 0)
      {
        OutputTextParagraph.Inlines.Add(new LineBreak());
      }

      var Brush = GetBrushForLogType(LogMsg.Type);

      OutputTextParagraph.Inlines.Add(new Run(GetLabelFromLogType(LogMsg.Type)) { Foreground = Brush, FontFamily = LabelFontFamily, FontWeight = FontWeights.Bold });
      var run = new Run(CreateMessage(LogMsg)) { Foreground = Brush, FontWeight = LogMsg.Type == Log.MessageType.Error ? FontWeights.SemiBold : FontWeights.Normal };
      OutputTextParagraph.Inlines.Add(run);
      // Only the message run is recorded. The label never changes when a message is updated.
      _LogMessageRuns[LogMsg] = run;
    }

    private void OnLog_FilteredOutput_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Before the template applies there is no paragraph to append to, so events are ignored and
      // OnApplyTemplate rebuilds later.
      if (_RichTextBox == null) return;
      if (OutputTextParagraph == null) return;

      if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
      {
        foreach (Log.LogMessage LogMessage in e.NewItems)
        {
          AppendLogMessage(LogMessage);
        }
        _RichTextBox.ScrollToEnd();
      }
      else
      {
        // Lines are not tracked by position, so Remove, Replace, Move, Reset, and an Add without
        // items all rebuild from scratch.
        RefreshOutput();
      }
    }

    private void OnLog_MessageUpdated(object? sender, Log.LogMessage e)
    {
      // Updates for messages that are not on screen, such as filtered-out ones, are ignored.
      if (_LogMessageRuns.TryGetValue(e, out var run))
      {
        run.Text = CreateMessage(e);
      }
    }

    private void OnCommand_Clear_Clicked(Object sender, RoutedEventArgs e)
    {
      // The view is not cleared here. It changes only through notifications from the log.
      Log?.ClearAll();
    }

    private void OnCommand_Copy_Clicked(Object sender, RoutedEventArgs e)
    {
      if (Log == null) return;

      var StringBuilder = new StringBuilder();

      foreach (Log.LogMessage LogMessage in Log.FilteredOutput)
      {
        // Each line uses the same label and count format as the display and ends with '\n',
        // including the last one.
        StringBuilder.Append(GetLabelFromLogType(LogMessage.Type)).Append(CreateMessage(LogMessage)).Append('\n');
      }

      Clipboard.SetText(StringBuilder.ToString());
    }

  }
}
