/*
 * Loads and saves per-identifier user state, which holds a list of recent directories, as XML
 * files named after the identifier under the app data folder. Load fills a static cache on first
 * access and returns the same cached object afterward. Callers change that object and then call
 * Save with the same identifier to write it. Save writes only what is cached, so it does nothing
 * for an identifier that was never loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Cocktail.Utility;

namespace Cocktail.Model;

[Serializable]
public class ProjectUserState
{
    public List<RecentDirectory> RecentDirectories { get; set; } = new();
}

public static class ProjectUserStateStore
{
    // Cache by UniqueId to avoid repeated disk IO
    static readonly Dictionary<string, ProjectUserState> _cache =
        new Dictionary<string, ProjectUserState>(StringComparer.OrdinalIgnoreCase);

    static string FolderPath()
    {
        return Path.Combine(Globals.AppDataPath, "ProjectUserStates");
    }

    static string FilePath(string uniqueId)
    {
        return Path.Combine(FolderPath(), uniqueId + ".xml");
    }

    public static ProjectUserState Load(string uniqueId)
    {
        if (string.IsNullOrEmpty(uniqueId))
            return null;

        ProjectUserState state;
        if (_cache.TryGetValue(uniqueId, out state))
            return state;

        state = null;
        // A missing, unreadable or unparsable file leaves state null, and the next step turns that
        // into a new empty state instead of an error.
        try
        {
            string p = FilePath(uniqueId);
            if (File.Exists(p))
            {
                using (FileStream f = new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlSerializer unserializer = new XmlSerializer(typeof(ProjectUserState), string.Empty);
                    state = unserializer.Deserialize(f) as ProjectUserState;
                }
            }
        }
        catch
        {
            state = null; // e.g., InvalidOperationException due to old schema
        }

        if (state == null)
            state = new ProjectUserState();

        // Even a fresh empty state is cached, so later Loads return it without reading the disk
        // again.
        _cache[uniqueId] = state;
        return state;
    }

    public static void Save(string uniqueId)
    {
        if (string.IsNullOrEmpty(uniqueId))
            return;

        ProjectUserState state;
        if (!_cache.TryGetValue(uniqueId, out state) || state == null)
            return; // nothing to save

        try
        {
            // The folder is created before each write, because a first Save can run before the
            // folder exists.
            Directory.CreateDirectory(FolderPath());
            ResilientFile.Write(FilePath(uniqueId), stream =>
            {
                XmlSerializer ser = new XmlSerializer(typeof(ProjectUserState), string.Empty);
                ser.Serialize(stream, state);
            });
        }
        catch
        {
            // Ignore user-state save failures
        }
    }
}
