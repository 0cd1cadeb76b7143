namespace Cocktail.Properties {


   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
   internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
   {

      public Settings()
      {
      }
      private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

      public static Settings Default
      {
         get
         {
            return defaultInstance;
         }
      }

      [global::System.Configuration.UserScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
      public global::System.Windows.GridLength ProjectExplorerWidth
      {
         get
         {
            return ((global::System.Windows.GridLength)(this["ProjectExplorerWidth"]));
         }
         set
         {
            this["ProjectExplorerWidth"] = value;
         }
      }

      [global::System.Configuration.UserScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
      public global::System.Windows.GridLength PropertiesPanelWidth
      {
         get
         {
            return ((global::System.Windows.GridLength)(this["PropertiesPanelWidth"]));
         }
         set
         {
            this["PropertiesPanelWidth"] = value;
         }
      }

      [global::System.Configuration.UserScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
      public global::System.Windows.GridLength LogPanelHeight
      {
         get
         {
            return ((global::System.Windows.GridLength)(this["LogPanelHeight"]));
         }
         set
         {
            this["LogPanelHeight"] = value;
         }
      }

      [global::System.Configuration.UserScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" />")]
      public global::System.Collections.Specialized.StringCollection LastUsedDirectories
      {
         get
         {
            return ((global::System.Collections.Specialized.StringCollection)(this["LastUsedDirectories"]));
         }
         set
         {
            this["LastUsedDirectories"] = value;
         }
      }
   }
}
