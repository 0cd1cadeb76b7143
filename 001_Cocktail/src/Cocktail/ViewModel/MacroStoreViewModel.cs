/*
 * Keeps the project's macros as view models and expands bracketed macro calls in text. The store
 * wraps each model Macro in a MacroViewModel through a synced collection. Each MacroViewModel
 * derives a recognizer, its input format up to the first '{', and registers itself under that key
 * in the store's MacroDictionary; the store drops the entry when the macro leaves the collection.
 * Expand finds bracketed tokens, looks up the recognizer, checks the macro's regex and parameter
 * count, and splices in the formatted output. Import and Export move whole macro stores through
 * XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Windows;
using System.Collections.Specialized;
using System.IO;
using Velmetix.Core;
using Velmetix.Core.Undo;
using Cocktail.Model;
using Cocktail.Utility;

namespace Cocktail.ViewModel
{
  public class MacroStoreViewModel : TabItemViewModel
  {
    SyncedCollection<MacroViewModel> m_macros;
    MacroStore m_macroStore;
    /// <summary>
    /// Maps a recognizer to the one macro registered under it; a macro whose recognizer is already
    /// taken stays out of it and flags NameError.
    /// </summary>
    Dictionary<string, MacroViewModel> m_macroDictionary = new Dictionary<string, MacroViewModel>();

    public MacroStoreViewModel(MacroStore model, IUndoContext undoContext)
      : base(model, undoContext)
    {
      m_macroStore = model;
      // NewMacro wraps each model Macro in a view model; items that are not Macro give null.
      Macros = new SyncedCollection<MacroViewModel>(model.Macros, undoContext, NewMacro);
      Macros.CollectionChanged += (sender, e) =>
      {
        if (e.Action == NotifyCollectionChangedAction.Remove)
        {
          foreach (MacroViewModel macro in e.OldItems)
          {
            // Removes the entry only if this macro owns it, because a duplicate recognizer leaves
            // another macro registered under the same key.
            if (!string.IsNullOrEmpty(macro.MacroRecognizer) && MacroDictionary.TryGetValue(macro.MacroRecognizer, out MacroViewModel registered) && registered == macro)
            {
              MacroDictionary.Remove(macro.MacroRecognizer);
            }
          }
        }
      };
    }

    MacroViewModel NewMacro(object item)
    {
      Macro macro = item as Macro;
      if (macro != null)
      {
        return new MacroViewModel(macro, UndoContext, this);
      }
      else return null;
    }

    public MacroStore Model
    {
      get { return m_macroStore; }
      set
      {
        m_macroStore = value;
        Properties = new PropertyCollection(m_macroStore, UndoContext);        
        OnPropertyChanged("Model");
      }
    }

    public override string Name { get { return "Macros"; } }

    public SyncedCollection<MacroViewModel> Macros
    {
      get { return m_macros; }
      set
      {
        m_macros = value;
      }
    }

    public Dictionary<string, MacroViewModel> MacroDictionary
    {
      get { return m_macroDictionary; }
      set 
      {
        m_macroDictionary = value;
      }
    }

    public void Export(string exportPath)
    {
      // Serializes the whole store as XML with an empty default namespace, written through
      // ResilientFile.
      ResilientFile.Write(exportPath, stream =>
    {
      XmlSerializer serializer = new XmlSerializer(typeof(MacroStore), string.Empty);
      serializer.Serialize(stream, Model);
    });
    }

    public void Import(string filePath)
    {
      MacroStore macros = null;

      // Any failure to open or parse the file is swallowed, which leaves macros null so nothing is
      // imported.
      try
      {
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(MacroStore), string.Empty);
          macros = serializer.Deserialize(stream) as MacroStore;
        }
      }
      catch { }

      if (macros == null) return;

      foreach (Macro macro in macros.Macros)
      {
        // Macros are appended rather than replacing existing ones, and they are added to the model
        // list that the synced Macros collection was built on.
        Model.Macros.Add(macro);
      }
    }

    public override bool Save(bool saveAs = false)
    {
      // Saves the whole project rather than the store alone, and marks the undo context saved only
      // if that succeeds.
      if (Globals.Instance.MainWindowVM.Project.Save())
      {
        UndoContext.SetSaved();
        return true;
      }
      else return false;
    }

    public void NewMacro()
    {
      Model.Macros.Add(new Macro());
    }

    /// <summary>
    /// Returns input unchanged when it has no '['; otherwise ExpandRecursive rewrites output in
    /// place through its ref argument.
    /// </summary>
    public string Expand(string input)
    {
      string output = input;

      int index = output.IndexOf('[');

      if (index >= 0)
      {
        ExpandRecursive(ref output, index);
      }

      return output;
    }

    /// <summary>
    /// Recurses to the next '[' first, so brackets further right, and nested ones, are expanded
    /// before this one is examined. Example with a macro whose InFormat is "bold{0}" and OutFormat
    /// "&lt;b&gt;{0}&lt;/b&gt;": for "Say [bold{hi}]", index is 4 and end is 13. The content is
    /// "bold{hi}" and the recognizer is "bold". The regex matches, one argument "hi" is read, and
    /// output becomes "Say &lt;b&gt;hi&lt;/b&gt;".
    /// </summary>
    public string ExpandRecursive(ref string output, int index)
    {
      int start = output.IndexOf('[', index + 1);

      if (start > index)
      {
        ExpandRecursive(ref output, start);
      }

      bool more = true;

      while (more)
      {
        more = false;

        int end = output.IndexOf(']', index);

        // A missing ']' or an empty "[]" fails this test and ends the scan for this call, since
        // more stays false.
        if (end > index + 1)
        {           
          string inputFormat = output.Substring(index + 1, end - (index + 1));

          int inlineIndex = inputFormat.IndexOf('{');

          if (inlineIndex == -1) inlineIndex = inputFormat.Length;

          // The name is the text before the first '{', matching how MacroViewModel builds its
          // recognizer.
          string macro = inputFormat.Substring(0, inlineIndex);

          MacroViewModel macroVm;

          // Check if this is a known macro
          if (MacroDictionary.TryGetValue(macro, out macroVm))
          {
            // length spans both brackets, so index + 1 and length - 2 give the regex only the text
            // between them.
            int length = end + 1 - index;
            if (macroVm.RegexMatch != null && macroVm.RegexMatch.Match(output, index + 1, length - 2).Success)
            {
              Regex parameterRegex = new Regex("{(.*?)}");

              var matches = parameterRegex.Matches(inputFormat);

              // A token whose brace-group count differs from the macro's NumParameters is left as
              // written.
              if (matches.Count == macroVm.NumParameters)
              {

                string[] inArguments = new string[matches.Count];

                for (int i = 0; i < matches.Count; i++)
                {
                  if (matches[i].Groups.Count > 0)
                  {
                    inArguments[i] = matches[i].Groups[1].Value;
                  }
                }              

                string outputFormatted = string.Format(macroVm.Model.OutFormat, inArguments);

                // This replaces the text
                output = output.Substring(0, index) + outputFormatted + output.Substring(end + 1);
              }
            }
          }

          // Continues from just past this '[' to the next one; after a replacement the search runs
          // over the rewritten text.
          index = index + 1;
          index = output.IndexOf('[', index);
          more = index >= 0;
        }
      }

      return output;
    }
  }

  /// <summary>
  /// Wraps one Macro, keeps its recognizer registered in the parent store, and rebuilds its match
  /// regex and sample strings whenever the formats change.
  /// </summary>
  public class MacroViewModel : ViewModelBase
  {
    Macro m_macro;
    readonly MacroStoreViewModel m_parent;
    string m_sampleInput;
    string m_sampleOutput;
    /// <summary>
    /// InFormat text before the first '{'; the key under which this macro is registered in the
    /// parent's MacroDictionary.
    /// </summary>
    string m_macroRecognizer;
    Regex m_regexMatch;
    int m_numParameters;
    /// <summary>
    /// True when another macro already holds this recognizer, so this one was not registered.
    /// </summary>
    bool m_nameError;

    public MacroViewModel(Macro model, IUndoContext undoContext, ViewModelBase parent)
      : base(model, undoContext)
    {
      m_macro = model;

      if (parent is MacroStoreViewModel p) m_parent = p;
     
      // Registers the recognizer and builds the regex up front; afterwards an InFormat change
      // redoes both, while an OutFormat change only rebuilds the regex and samples.
      UpdateMacroRecognizer();
      UpdateRegularExpression();

      Properties["InFormat"].ValueChanged += MacroViewModel_ValueChanged;
      Properties["OutFormat"].ValueChanged += (sender, e) =>
      {
        UpdateRegularExpression();
      };

    }

    public Macro Model
    {
      get { return m_macro; }
      set
      {
        m_macro = value;
        if (m_macro != null)
        {
          Properties = new PropertyCollection(m_macro, UndoContext);
          UpdateRegularExpression();
        }
        OnPropertyChanged("Model");
      }
    }

    internal string MacroRecognizer
    {
      get { return m_macroRecognizer; }
      set
      {
        // Only a real change touches the dictionary. The old key is released if this macro owns
        // it, then the new key is claimed if it is free; otherwise NameError is set. Example: a
        // second macro with InFormat "bold{0}" gets NameError true, and the first macro keeps
        // "bold".
        if (m_macroRecognizer != value)
        {
          // Unregister existing macro
          if (m_macroRecognizer != null && m_parent.MacroDictionary.TryGetValue(m_macroRecognizer, out MacroViewModel registered) && registered == this)
          {
            m_parent.MacroDictionary.Remove(m_macroRecognizer);
          }

          // Re-register
          if (value != null)
          {
            if(!m_parent.MacroDictionary.ContainsKey(value))
            {
              m_parent.MacroDictionary.Add(value, this);
              NameError = false;
            }
            else
            {
              NameError = true;
            }
          }

          m_macroRecognizer = value;
          OnPropertyChanged("InputString");
        }
      }
    }

    // Highlight this item in UI
    public override bool IsSelected
    {
      get { return m_isSelected; }
      set
      {
        m_isSelected = value;
        OnPropertyChanged("IsSelected");
      }
    }

    private void MacroViewModel_ValueChanged(object sender, ValueChangedEventArgs e)
    {
      UpdateMacroRecognizer();
      UpdateRegularExpression();
    }

    private void UpdateMacroRecognizer()
    {
      // An empty InFormat leaves the recognizer as it was; "bold{0}" gives "bold", and an InFormat
      // with no '{' is used whole.
      if (!string.IsNullOrEmpty(Model.InFormat))
      {
        char[] bracket = new char[] { '{' };
        int bracketIndex = Model.InFormat.IndexOfAny(bracket);
        if (bracketIndex < 0) bracketIndex = Model.InFormat.Length;
        MacroRecognizer = Model.InFormat.Substring(0, bracketIndex);
      }
    }

    internal bool IsValid()
    {
      return !string.IsNullOrEmpty(MacroRecognizer)
        && !string.IsNullOrEmpty(Model.InFormat)
        && !string.IsNullOrEmpty(Model.OutFormat);
    }

    public int NumParameters
    {
      get { return m_numParameters; }
      private set { m_numParameters = value; OnPropertyChanged("NumParameters"); }
    }

    public Regex RegexMatch
    {
      get { return m_regexMatch; }
      private set { m_regexMatch = value; OnPropertyChanged("RegexMatch"); }
    }

    public string SampleInput
    {
      get { return m_sampleInput; }
      set { m_sampleInput = value; OnPropertyChanged("SampleInput"); }
    }

    public string SampleOutput
    {
      get { return m_sampleOutput; }
      set { m_sampleOutput = value; OnPropertyChanged("SampleOutput"); }
    }

    public bool NameError
    {
      get { return m_nameError; }
      private set { m_nameError = value; OnPropertyChanged("NameError"); }
    }

    /// <summary>
    /// Needs both formats; otherwise the previous regex and samples stay as they were.
    /// </summary>
    private void UpdateRegularExpression()
    {
      if (!string.IsNullOrEmpty(Model.InFormat) && !string.IsNullOrEmpty(Model.OutFormat))
      {
        try
        {
          MatchCollection matches = Regex.Matches(Model.InFormat, "{.*?}");

          // ExpandRecursive compares this count with the number of brace groups in a token.
          NumParameters = matches.Count;

          // Anchors the whole token, allows one leading space and turns each brace group into a
          // capture, so "bold{0}" becomes "^ ?bold{(.*?)}$".
          string pattern = "^ ?" + Model.InFormat + "$";
          pattern = Regex.Replace(pattern, "{.*?}", "{(.*?)}");
          RegexMatch = new Regex(pattern);

          if (NumParameters > 0)
          {
            string[] inArguments = new string[NumParameters];
            string[] outArguments = new string[NumParameters];

            // Set up arguments for string format
            for (int i = 0; i < NumParameters; i++)
            {
              inArguments[i] = "{param" + i.ToString() + "}";
              outArguments[i] = "value" + i;
            }

            // "bold{0}" and "<b>{0}</b>" give "[bold{param0}]" and "<b>value0</b>"; brace groups
            // that are not valid format items make string.Format throw, which is logged below.
            SampleInput = string.Format(Model.InFormat, inArguments);
            SampleInput = "[" + SampleInput + "]";
            SampleOutput = string.Format(Model.OutFormat, outArguments);

          }
          else
          {
            SampleInput = "[" + Model.InFormat + "]";
            SampleOutput = Model.OutFormat;
          }
        }
        catch (Exception e)
        {
          Globals.Instance.Log.Error("Unable to create sample from " + Model.InFormat + ", " + Model.OutFormat, e);
        }
      }
    }

    public string Expand(string input)
    {
      string output = input;

      // Unlike the store's Expand, this matches the input whole, reads braces from the input as
      // given and does not compare their count with NumParameters.
      if (RegexMatch != null && RegexMatch.IsMatch(input))
      {
        Regex r = new Regex("{(.*?)}");

        string[] parameters = r.Matches(input).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        output = string.Format(Model.OutFormat, parameters);
      }

      return output;
    }
  }

}
