/*
 * Holds a single project path string, exposed under the display label "Project Path" through a
 * StringProperty attribute.
 */
using System.IO;
using System.Windows.Controls;
using Velmetix.Core;

namespace Cocktail.Model;

public class ProjectFolder
{
    string _projectPath;

    [StringProperty("Project Path")]
    public string ProjectPath
    {
        get
        {
            return _projectPath;
        }
        set
        {
            _projectPath = value;
        }
    }

    public ProjectFolder()
    {
    }
}
