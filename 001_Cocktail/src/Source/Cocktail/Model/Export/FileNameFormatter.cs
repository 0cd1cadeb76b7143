/*
 * Builds export file names and paths from a pattern, and assembles help text that lists the
 * supported tokens. Format rewrites a pattern through a fixed sequence of string replacements
 * taken from a FileNameContext. When the context has both a data source and an item id, Format
 * passes the partly resolved text to ResolveExplicitColumnTokens, which looks up a cell for each
 * named column and reports misses through LogUnresolvedColumn. Those warnings are de-duplicated in
 * a static set that every caller shares until ResetWarnings clears it. DescribeTokens and
 * DescribeCommandTokens build help text, and DescribeTokens adds the current project's column
 * headers through ColumnTokenList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cocktail.Utility;
using Cocktail.Model.Data;
using Cocktail;

namespace Cocktail.Model.Export
{
    public static class FileNameFormatter
    {
        /// <summary>
        /// Holds one key per data-source name and column header already warned about. The field is
        /// static, so every export and thread shares the set until ResetWarnings clears it.
        /// </summary>
        private static readonly HashSet<string> m_warnedPairs = new HashSet<string>();
        /// <summary>
        /// Every read or write of m_warnedPairs happens inside a lock on this object.
        /// </summary>
        private static readonly object m_warnedPairsLock = new object();

        /// <summary>
        /// Produce a human-readable description of the tokens supported by
        /// FilePathPatternProperty, for display via PropertyDetails.
        /// </summary>
        public static string DescribeTokens(TokenScope scope)
        {
            StringBuilder sb = new StringBuilder(AF("L9puSPjt8a5wb2u0DyJE4Q=="));

            sb.AppendLine();
            sb.AppendLine(AF("EMiXdJKuHX6acgwelbXxmw=="));
            sb.AppendLine(AF("gJHhMc4aRMr53i2yB/Rs1X2MJJUq60P4Yy0P81u9yLgxBpuEOpujhQkdUog4Dqhn"));
            sb.AppendLine(AF("lFci8YIa5bSqrBfk/VBYRLfrUT+/nZyjl33bYYf7VNYgwioR0NH3TZCCViDueI/o"));
            sb.AppendLine(AF(""));

            // Image scope adds its per-image lines here. Every other TokenScope value, Sheet
            // included, takes the else branch instead.
            if (scope == TokenScope.Image)
            {
                sb.AppendLine(AF(""));
                sb.AppendLine(AF(""));
                sb.AppendLine(AF(""));
                sb.AppendLine(AF(""));
            }
            else
            {
                sb.AppendLine(AF("vfdDr+gdy5eFh0vWvMTnAmgeWBXEUD2zklbJ4qZFJIbv1Fq1YqrNvaRchXumwYBZ"));
            }

            sb.AppendLine(AF("Nqk8AWconr8TNDqBB51CaV9jK6Z0ykM2uahuOPkgz+RIBMrE7brYD+Hx6mojb8Y+"));

            if (scope == TokenScope.Image)
            {
                sb.AppendLine(AF("CN1BdLse75P0b8ONlE6UrNXTJuaK0AzasIi6MQgZBlYPy7HqI5UZJdrxijNuxQfW"));
            }

            sb.AppendLine();
            // This uses Append, not AppendLine, so the text ends without a trailing newline unless
            // the column section below adds to it.
            sb.Append(AF("SyYAylrCADlRJxPBfiBd4Q=="));

            // Data Source columns live on the per-image scope only — a sheet
            // can cover many data sources simultaneously, so they don't
            // resolve there.
            if (scope == TokenScope.Image)
            {
                // The list is null when there is no project or no usable header, and the column
                // section is then left out entirely.
                string columnTokenList = ColumnTokenList();

                if (!System.String.IsNullOrEmpty(columnTokenList))
                {
                    // The first AppendLine ends the line left open by the Append above, and the
                    // second leaves a blank line before the column heading.
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine(AF("Agm6t3byr6ni4UrrmDXhM/fB0AOPmuIPSj+0oXrNGBg="));
                    sb.Append(AF("lULJyj8gI68/Pdwrl9sN+w==") + columnTokenList);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produce a human-readable description of the tokens supported by
        /// the CommandLine property on exporters.
        /// </summary>
        public static string DescribeCommandTokens(bool perImage)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // perImage selects this opening line and decides whether the two extra lines at the
            // end of the first block are added.
            stringBuilder.AppendLine(perImage
                ? AF("HSFpA8ZgvP0yuM2K55H1bPYt3jaT9N1f8cBUAbHDnKAhBc262nQalrJQoXt1ZoQk")
                : AF("YWIkQ/yoQ+Hof/9eSPXGF0UD28RUw1KOiLoCS88N43jfy0b0gOSkkhi2o8OuHPfJ")
            );
            stringBuilder.AppendLine(AF("ltMBtIxcxMcADSq9+MRmqiC2tXnKNq2bkpZGTWHMRHVJ2o68zSQM/JZg7vcztzYa1LDlVtGB7OfiSRBrG0J/i8jSXz/DxWGQ0GoBpQ5XYuE="));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(AF("D+Yk1En4ByOISd8pZ7RuDu0QAL8jiBCZTbopS+JtSDoE5UbeWpvYfQKLE3+5xOq6"));
            stringBuilder.AppendLine(AF("k+NISqySsPN4yCwsKSD5epvkDHUlV2gGPohXxOndFhHiQI6e7pgqY1cPueGdKMqK"));
            stringBuilder.AppendLine(AF(""));

            if (perImage)
            {
                stringBuilder.AppendLine(AF(""));
                stringBuilder.AppendLine(AF(""));
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine(AF("mBu9AsCs2HRu8zq+ta8gs5aaVDxKdm/8CC0U67L11S7OVg+Edgy7OoabHaPJajAA"));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(AF("zuzwJrjf1hB9Agq8af1GXIV8XWTYvyNPlWemO6k9LzGs+rzqv4gQ81p27l+KpvJb"));
            // Append rather than AppendLine, so the returned text has no trailing newline.
            stringBuilder.Append(AF("oDF2gszRcFZAbCNqLEVDNDwRu9SEx1N8X82mi3DuA2dYBrz0rPTlsnx25wrgELZ3"));

            return stringBuilder.ToString();
        }

        // For each DataSource in the project, list its column headers
        // (DataSourceColumn.Header). Headers are deduped case-insensitively
        // so the same column can't show up twice when two columns
        // happen to share a header.
        private static string ColumnTokenList()
        {
            // The null-conditional operator makes a missing Globals instance behave the same as
            // having no open project.
            Project project = Globals.Instance?.CurrentProject;

            if (project == null)
            {
                return null;
            }

            List<string> entries = new List<string>();

            foreach (DataSource ds in project.DataSources)
            {
                // Data sources that are null or have no Columns collection add nothing.
                if (ds?.Columns != null)
                {
                    foreach (DataSourceColumn col in ds.Columns.Values)
                    {
                        // Only the first spelling seen is kept: headers "Name" and then "NAME"
                        // give a single entry, "Name". Null and empty headers are never listed.
                        if (!System.String.IsNullOrEmpty(col.Header) &&
                            !entries.Contains(col.Header, StringComparer.OrdinalIgnoreCase))
                        {
                            entries.Add(col.Header);
                        }
                    }
                }
            }

            // Returning null instead of an empty string lets DescribeTokens skip the whole column
            // section with one check.
            if (entries.Count == 0)
            {
                return null;
            }

            return String.Join(AF("Nh6cUhUf4ca21FwE9ngG6A=="), entries);
        }

        public static string Format(string pattern, FileNameContext ctx)
        {
            // Null and empty patterns come back unchanged, so a null pattern yields null, not an
            // empty string.
            if (String.IsNullOrEmpty(pattern))
            {
                return pattern;
            }

            // Each Replace below scans the whole current string, including text inserted by
            // earlier replacements, so the order of these calls matters. Replace here is ordinal
            // and case-sensitive.
            string result = pattern;

            // Container and Project are inserted as given, with null becoming empty. Language
            // first passes through FileUtility.CleanFileName.
            result = result.Replace(AF("B7urtvIx5ATX0khmpGK8+g=="), ctx.Container ?? String.Empty);
            result = result.Replace(AF("bMbgtjAVLe7ly1AgYO0s1Q=="), ctx.Project ?? String.Empty);
            result = result.Replace(AF("P+ZpB8poGOLUfGV37tBadg=="), FileUtility.CleanFileName(ctx.Language ?? String.Empty, String.Empty));
            // IsBack selects one of two fixed strings.
            result = result.Replace(AF("UEw0NK70Ot84W13U0ZqStA=="), ctx.IsBack ? AF("WVM/llM+K/LAkxMrzHMnSw==") : AF("v+MSyXLSqibQF9TGrU2RKQ=="));
            // Date parts are not zero-padded: a March timestamp gives a month of 3, not 03.
            result = result.Replace(AF("B5lP/Q4F+Uoo6j7B4QBotA=="), ctx.Timestamp.Year.ToString());
            result = result.Replace(AF("8xvEuQRyBZn71snK/b2jhw=="), ctx.Timestamp.Month.ToString());
            result = result.Replace(AF("hC1KpEZJo/ZrB2rRJ3J/Mg=="), ctx.Timestamp.Day.ToString());
            // Hour, minute and second are joined by the same separator and are also unpadded, so
            // 9:05:07 gives 9, 5 and 7 with that separator between them.
            result = result.Replace(AF("4b86tJLwINgcOBnSrzGaZg=="), ctx.Timestamp.Hour.ToString() + AF("ZOqgi42D+WtuPoufa8Smug==") + ctx.Timestamp.Minute.ToString() + AF("ZOqgi42D+WtuPoufa8Smug==") + ctx.Timestamp.Second.ToString());

            // Without a value, the page token stays in the output as written. PadLeft(3, '0')
            // turns 7 into 007 and 42 into 042, while 1234 stays 1234.
            if (ctx.PageNumber.HasValue)
            {
                result = result.Replace(AF("4jh7iNe3ItBQFfpKvG1oUg=="), ctx.PageNumber.Value.ToString().PadLeft(3, '0'));
            }

            // The copy number follows the same padding rule, and a null CopyNumber leaves its
            // token in place.
            if (ctx.CopyNumber.HasValue)
            {
                result = result.Replace(AF("9Kvj3I33FRueTghXPAWlOw=="), ctx.CopyNumber.Value.ToString().PadLeft(3, '0'));
            }

            if (ctx.DataSource != null)
            {
                result = result.Replace(AF("iOUDrQgVQUBrMNwiP0zfRQ=="), ctx.DataSource.CleanName);
                // This builds a column form from the same prefix and suffix that
                // ResolveExplicitColumnTokens replaces, and it runs before that call.
                result = result.Replace(AF("hUDC+r0kg+XVUXqflOB+3A=="), AF("2M15qUJnTy+fjU6QMgioWQ==") + ctx.DataSource.CleanNameColumn + AF("h/BWzWv2Hn3/LVBAB3kfEw=="));
            }

            if (ctx.ItemId != null)
            {
                // The item id is cleaned with FileUtility.CleanFileName before it is inserted.
                result = result.Replace(AF("eMJF/hSO6PB1U7V1kFF5GA=="), FileUtility.CleanFileName(ctx.ItemId, String.Empty));
            }

            if (ctx.DataSource != null && ctx.ItemId != null)
            {
                // Column lookups need both a data source and an item id. If either is missing,
                // explicit column tokens stay in the result as written.
                result = ResolveExplicitColumnTokens(result, ctx.DataSource, ctx.ItemId);
            }

            // FileName, FilePath, ExportFolder and ProjectFolder are inserted verbatim, without
            // CleanFileName, so any separators they contain survive into the result.
            if( ctx.FileName != null )
            {
                result = result.Replace(AF("82UPP5xE0K6jRqSedlO81Q=="), ctx.FileName);
            }

            if( ctx.FilePath != null )
            {
                result = result.Replace(AF("eBSbDKo3a5OPt9n/Y8M9nw=="), ctx.FilePath);
            }

            if( ctx.ExportFolder != null )
            {
                result = result.Replace(AF("UnV2s8x8l+Pbsg72gyphaw=="), ctx.ExportFolder);
            }

            if (ctx.ProjectFolder != null)
            {
                result = result.Replace(AF("mX+Urd9pJBqU6fN+/2QdMw=="), ctx.ProjectFolder);
            }

            return result;
        }

        /// <summary>
        /// Clears the once-per (dataSource, columnHeader) warning dedupe.
        /// Call at the start of each render pass so the next pass gets a
        /// fresh warning.
        /// </summary>
        public static void ResetWarnings()
        {
            lock (m_warnedPairsLock)
            {
                m_warnedPairs.Clear();
            }
        }

        private static string ResolveExplicitColumnTokens(string pattern, DataSource dataSource, string itemId)
        {
            // A new Regex is constructed on each call, and group 1 of every match is read as a
            // column header.
            Regex regex = new Regex(AF("EjwKLHo37i+UF2Si9iSChO6xQtL18KeyTLILUc2eDf4="));

            // Matches come from the pattern as it was on entry, while the loop below rewrites
            // pattern. A header matched twice is fully replaced on its first pass, so the second
            // Replace finds nothing left to change.
            MatchCollection matches = regex.Matches(pattern);

            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i].Groups.Count <= 0)
                {
                    continue;
                }

                string columnHeader = matches[i].Groups[1].Value;

                // On a miss, the warning is recorded once per data source and header, and the
                // wrapped token is replaced with an empty string.
                if (!dataSource.TryGetCell(columnHeader, itemId, out object value, null, true))
                {
                    LogUnresolvedColumn(dataSource, columnHeader);
                    pattern = pattern.Replace(AF("2M15qUJnTy+fjU6QMgioWQ==") + columnHeader + AF("h/BWzWv2Hn3/LVBAB3kfEw=="), String.Empty);
                    continue;
                }

                // A null cell value becomes an empty string. Any other value is converted with
                // ToString and then cleaned by FileUtility.CleanFileName.
                pattern = pattern.Replace(AF("2M15qUJnTy+fjU6QMgioWQ==") + columnHeader + AF("h/BWzWv2Hn3/LVBAB3kfEw=="), FileUtility.CleanFileName(value?.ToString() ?? String.Empty, String.Empty));
            }

            return pattern;
        }

        private static void LogUnresolvedColumn(DataSource dataSource, string columnHeader)
        {
            // The key joins the data-source name and the header with a separator. The set uses the
            // default ordinal comparer, so headers that differ only in case are warned about
            // separately.
            string key = dataSource.Name + AF("UvP4MhJjdPjKm46usItl8Q==") + columnHeader;

            lock (m_warnedPairsLock)
            {
                // Add returns false when the key is already present, which ends the call before
                // any logging. The lock covers only the set, so the warning itself is written
                // outside it.
                if (!m_warnedPairs.Add(key))
                {
                    return;
                }
            }

            // An empty header gets a message that names only the data source.
            if (System.String.IsNullOrEmpty(columnHeader))
            {
                Globals.Instance.Log.Warning(AF("ymwliBs9S+wrz2SEWRDgDYvmxzz2TdoILJbEqdHHjfY=") + dataSource.Name + AF("NOmALNqqIDCfBSDgjd+kt1NWiX927JAwWvXVtlGmbr4="));
            }
            else
            {
                Globals.Instance.Log.Warning(AF("GxkBfUIAJlj5FzpAIhtuTgTBLwch5vnf5YT80o3Iha4=") + columnHeader + AF("+OpTpN+CQs+u4Q1OJTvbPo4DznQEoD8Fpu1cbFm5ksIPa2sH3Lgy4kF0kYJ6Q8fU") + dataSource.Name + AF("sU1qpuxEZkKKTo5SU005GJzOEl1bvXz9R33IozI/3C0="));
            }
        }

        public static string ResolvePath(string exportFolder, string resolvedName, string extension)
        {
            // The parts are joined by plain concatenation, with no separator added. For example,
            // out\ plus sets\card plus .png gives out\sets\card.png.
            string fullPath = exportFolder + resolvedName + extension;
            string directory = Path.GetDirectoryName(fullPath);

            // A bare name has no directory part, so nothing is created. Directory.CreateDirectory
            // also creates any missing parent folders and does nothing if the folder already
            // exists.
            if (!String.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return fullPath;
        }
    }
}
