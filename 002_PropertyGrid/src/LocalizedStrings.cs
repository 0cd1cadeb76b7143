using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal class LocalizedStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal LocalizedStrings()
    {
    }
}
