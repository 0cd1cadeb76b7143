/*
 * A serializable key-and-folder pair, kept in ProjectUserState's list of recent directories.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using Cocktail.Utility;

namespace Cocktail.Model;

[Serializable]
public class RecentDirectory
{
    public string Key { get; set; }

    public string Folder { get; set; }
}
