using System;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Xsl;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Collections.Generic;
using System.IO;
using Cocktail.Model.Serialization;
using System.Text.RegularExpressions;

namespace App.Views
{
    /// <summary>
    /// A view-model class that represents a macro store.
    /// </summary>
    /// <remarks>
    /// 
    /// Projects have a macro store; these are macros that can be creatively applied to export
    /// filenames; particularly useful for templated exports.  Projects own one macro store; this
    /// class is the view-model for it.
    /// 
    /// </remarks>
    public sealed class MacroStoreViewModel : ProfileViewModelBase
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="context"></param>
        public MacroStoreViewModel(Cocktail.Model.MacroStore model, IUndoContext context)
            : base(model, context)
        {
            this.model = model;
            // Model items that are not Macro objects map to null instead of a MacroItem.
            Macros = new SyncedCollection<MacroItem>(model.Macros, context, o => (o as Cocktail.Model.Macro) == null ? null : new MacroItem(o as Cocktail.Model.Macro, UndoContext, this));

            // Only Remove actions prune the dictionary.
            Macros.CollectionChanged += (s, e) =>
                {
                    // update map for removed items
                    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                    {
                        foreach (MacroItem removed in e.OldItems)
                        {
                            // Dictionary.Remove throws on a null key, so unnamed items are
                            // skipped.
                            if (!String.IsNullOrEmpty(removed.Name))
                                this.MacroDictionary.Remove(removed.Name);
                        }
                    }
                };
        }



        /// <summary>
        /// Gets or sets the model that this view-model represents.
        /// </summary>
        public Cocktail.Model.MacroStore Model
        {
            get { return model; }
            set
            {
                model = value;
                Properties = new PropertyCollection(model, this.UndoContext);
                OnPropertyChanged("Model");
            }
        }
        private Cocktail.Model.MacroStore model;


        /// <summary>
        /// Gets the display name of the macro store.
        /// </summary>
        public override String Name
        {
            get
            {
                return "Macro Store";
            }
        }


        /// <summary>
        /// Gets or sets the list of macros.
        /// </summary>
        public SyncedCollection<MacroItem> Macros
        {
            get { return macros; }
            set { macros = value; }
        }
        private SyncedCollection<MacroItem> macros = null;


        /// <summary>
        /// Gets or sets a mapping of macro name to its view-model.
        /// </summary>
        public Dictionary<string, MacroItem> MacroDictionary
        {
            get { return macroDictionary; }
            set { macroDictionary = value; }
        }
        private Dictionary<string, MacroItem> macroDictionary = new Dictionary<string, MacroItem>();
                

        /// <summary>
        /// Saves the macro store under the supplied filepath.
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToFile(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                // The empty default namespace must match the one in LoadFromFile, or saved files
                // won't read back.
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(Cocktail.Model.MacroStore), ""); 
                ser.Serialize(fs, Model);
            }
        }


        /// <summary>
        /// Loads macros only into this macro store from a file saved from the SaveToFile member.
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadFromFile(string filePath)
        {
            Cocktail.Model.MacroStore model_store = null;
            try
            {
                // FileShare.Read lets other readers open the file at the same time.
                using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(Cocktail.Model.MacroStore), "");
                    model_store = ser.Deserialize(fs) as Cocktail.Model.MacroStore;
                }
            }
            catch
            {
                // macros won't be loaded if exceptions occur
            }

            // model_store is null if reading failed or the root element isn't a MacroStore; the
            // store is then left unchanged.
            if (model_store == null)
                return;

            // append these saved macros to model that was saved along with project
            // going this way because the undo function won't be correct if we just
            // delete or insert new macro view-models.
            foreach (var macro in model_store.Macros)
            {
                // Existing macros are kept and the loaded ones are appended after them, with no
                // check for duplicate names.
                Model.Macros.Add(macro);
            }
        }
        


        /// <summary>
        /// Forces the save operation for this item.
        /// </summary>
        /// <param name="undoable"></param>
        /// <returns></returns>
        public override bool SaveForced(bool undoable = false)
        {
            // Saving the store means saving the whole project. The undo context is marked saved
            // only if that succeeds.
            if (AppSession.Instance.MainWindowVM.Project.Save(false))
            {
                UndoContext.SetSaved();
                return true;
            }
            return false;
        }


        
        /// <summary>
        /// Adds a new macro to the macro store.
        /// </summary>
        public void AddMacro()
        {
            Model.Macros.Add(new Cocktail.Model.Macro());
        }




        /// <summary>
        /// Parses the given string using macros (and nested macros).
        /// </summary>
        /// <remarks>
        /// This is intended to parse parameters (and all nested parameters) before feeding
        /// it into the macro for new parsing.
        /// </remarks>
        /// <param name="input"></param>
        public string ExpandMacros(string input)
        {
            string output = input;
            // Only the first '[' is located here; ExpandMacroAt finds every later one itself.
            int expr_begin = output.IndexOf('[', 0);
            if (expr_begin >= 0)
            {
                ExpandMacroAt(ref output, expr_begin);
            }
            return output;
        }

        /// <summary>
        /// Expands the macro at expr_begin and every '[' after it, rewriting line in place and also
        /// returning it. The rightmost bracket is expanded first, so nested macros are already
        /// expanded before their parent is matched.
        /// </summary>
        public string ExpandMacroAt(ref string line, int expr_begin)
        {
            int expr_end;
            MacroItem macroVM;
            bool nested = false;

            // For "[A{'[B]'}]", the recursion expands [B] first, and [A...] then sees the expanded
            // parameter text.
            int next_begin = line.IndexOf('[', expr_begin + 1);
            if (next_begin > expr_begin)
            {
                ExpandMacroAt(ref line, next_begin);
            }



            do
            {
                nested = false;

                // find bounds on macro
                expr_end = line.IndexOf(']', expr_begin);
                // At least one character must lie between the brackets. For "[]", or when no ']'
                // follows, the loop ends because nested stays false.
                if (expr_end > expr_begin + 1)
                {
                    string macroString = line.Substring(expr_begin + 1, expr_end - (expr_begin + 1));

                    // find macro to extract from
                    int paramBegin = macroString.IndexOf('{', 0);
                    if (paramBegin == -1)
                        paramBegin = macroString.Length;
                    string macroName = macroString.Substring(0, paramBegin);
                    if (MacroDictionary.TryGetValue(macroName, out macroVM))
                    {
                        // The span runs from '[' through ']' inclusive.
                        int len = expr_end + 1 - expr_begin;

                        // super expensive!! for nested macros!!
                        if (macroVM.RegexMatch != null && macroVM.RegexMatch.Match(line, expr_begin, len).Success)
                        {
                            // find all params we need
                            Regex regex = new Regex(@"'(.*?)'");
                            MatchCollection matches = regex.Matches(macroString);

                            // make sure all params were used
                            if (matches.Count == macroVM.NumParameters)
                            {

                                // extract all matched params into array
                                string[] exprs = new string[matches.Count];
                                for (int p = 0; p < matches.Count; ++p)
                                {
                                    if (matches[p].Groups.Count > 0)
                                        exprs[p] = matches[p].Groups[1].Value;
                                }

                                // replace with params
                                string outWithExprParams = String.Format(macroVM.Model.OutFormat, exprs);


                                // now replace and go from there
                                line = macroVM.RegexMatch.Replace(line, outWithExprParams, 1, expr_begin);
                            }
                        }

                    }

                    // The search resumes after the current '[', because the replaced text may have
                    // shifted positions.
                    expr_begin++;
                    expr_begin = line.IndexOf('[', expr_begin);
                    nested = expr_begin >= 0;
                }

            } while (nested);

            return line;
        }
    }
}
