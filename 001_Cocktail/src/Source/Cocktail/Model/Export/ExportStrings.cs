// The table of strings the obfuscator moved out of the export classes: AF(literal) gives the text the literal stands for.
global using static Cocktail.Model.Export.ExportStrings;

using System.Collections.Generic;

namespace Cocktail.Model.Export
{
    internal static class ExportStrings
    {
        private static readonly Dictionary<string, string> m_texts = new Dictionary<string, string>
        {
            { "JiojqPlhP6CVhxbqnCy+NA==", "$Id_$Side_$Copy" },
            { "uCXRaQIITKG2N/jESCaTas09VCpU5XO1C4KA9YtkmtEJrzruIki4PzK1rSKad94H", "Working color profile is not a CMYK profile: '" },
            { "wcU0joQpEKxLE5+K6Iow2w==", "'." },
            { "L9puSPjt8a5wb2u0DyJE4Q==", "Tokens:" },
            { "EMiXdJKuHX6acgwelbXxmw==", "Case matters." },
            { "gJHhMc4aRMr53i2yB/Rs1X2MJJUq60P4Yy0P81u9yLgxBpuEOpujhQkdUog4Dqhn", "$ProjectName, $Container (set), $Language" },
            { "lFci8YIa5bSqrBfk/VBYRLfrUT+/nZyjl33bYYf7VNYgwioR0NH3TZCCViDueI/o", "$Year, $Month, $Day, $Time (H-M-S)" },
            { "", "" },
            { "vfdDr+gdy5eFh0vWvMTnAmgeWBXEUD2zklbJ4qZFJIbv1Fq1YqrNvaRchXumwYBZ", "$Page - page number (001, 002, ...)" },
            { "Nqk8AWconr8TNDqBB51CaV9jK6Z0ykM2uahuOPkgz+RIBMrE7brYD+Hx6mojb8Y+", "$Side - Front or Back, by card side" },
            { "CN1BdLse75P0b8ONlE6UrNXTJuaK0AzasIi6MQgZBlYPy7HqI5UZJdrxijNuxQfW", "$Copy - copy number (001, 002, ...)" },
            { "SyYAylrCADlRJxPBfiBd4Q==", "\\ = subfolder" },
            { "Agm6t3byr6ni4UrrmDXhM/fB0AOPmuIPSj+0oXrNGBg=", "${Header} - value of a column" },
            { "lULJyj8gI68/Pdwrl9sN+w==", "Headers: " },
            { "HSFpA8ZgvP0yuM2K55H1bPYt3jaT9N1f8cBUAbHDnKAhBc262nQalrJQoXt1ZoQk", "Runs after each image is written." },
            { "YWIkQ/yoQ+Hof/9eSPXGF0UD28RUw1KOiLoCS88N43jfy0b0gOSkkhi2o8OuHPfJ", "Runs once after the export is done." },
            { "ltMBtIxcxMcADSq9+MRmqiC2tXnKNq2bkpZGTWHMRHVJ2o68zSQM/JZg7vcztzYa1LDlVtGB7OfiSRBrG0J/i8jSXz/DxWGQ0GoBpQ5XYuE=", "Each line is one command. These tokens are replaced before it runs:" },
            { "D+Yk1En4ByOISd8pZ7RuDu0QAL8jiBCZTbopS+JtSDoE5UbeWpvYfQKLE3+5xOq6", "$ExportFolder - the export folder" },
            { "k+NISqySsPN4yCwsKSD5epvkDHUlV2gGPohXxOndFhHiQI6e7pgqY1cPueGdKMqK", "$ProjectFolder - the project folder" },
            { "mBu9AsCs2HRu8zq+ta8gs5aaVDxKdm/8CC0U67L11S7OVg+Edgy7OoabHaPJajAA", "The file name tokens can be used too." },
            { "zuzwJrjf1hB9Agq8af1GXIV8XWTYvyNPlWemO6k9LzGs+rzqv4gQ81p27l+KpvJb", "Example: explorer \"$ExportFolder\"" },
            { "oDF2gszRcFZAbCNqLEVDNDwRu9SEx1N8X82mi3DuA2dYBrz0rPTlsnx25wrgELZ3", "Put paths with spaces in quotes." },
            { "Nh6cUhUf4ca21FwE9ngG6A==", ", " },
            { "B7urtvIx5ATX0khmpGK8+g==", "$Container" },
            { "bMbgtjAVLe7ly1AgYO0s1Q==", "$ProjectName" },
            { "P+ZpB8poGOLUfGV37tBadg==", "$Language" },
            { "UEw0NK70Ot84W13U0ZqStA==", "$Side" },
            { "WVM/llM+K/LAkxMrzHMnSw==", "Back" },
            { "v+MSyXLSqibQF9TGrU2RKQ==", "Front" },
            { "B5lP/Q4F+Uoo6j7B4QBotA==", "$Year" },
            { "8xvEuQRyBZn71snK/b2jhw==", "$Month" },
            { "hC1KpEZJo/ZrB2rRJ3J/Mg==", "$Day" },
            { "4b86tJLwINgcOBnSrzGaZg==", "$Time" },
            { "ZOqgi42D+WtuPoufa8Smug==", "-" },
            { "4jh7iNe3ItBQFfpKvG1oUg==", "$Page" },
            { "9Kvj3I33FRueTghXPAWlOw==", "$Copy" },
            { "iOUDrQgVQUBrMNwiP0zfRQ==", "$DataSource" },
            { "hUDC+r0kg+XVUXqflOB+3A==", "$Name" },
            { "2M15qUJnTy+fjU6QMgioWQ==", "${" },
            { "h/BWzWv2Hn3/LVBAB3kfEw==", "}" },
            { "eMJF/hSO6PB1U7V1kFF5GA==", "$Id" },
            { "82UPP5xE0K6jRqSedlO81Q==", "$FileName" },
            { "eBSbDKo3a5OPt9n/Y8M9nw==", "$FilePath" },
            { "UnV2s8x8l+Pbsg72gyphaw==", "$ExportFolder" },
            { "mX+Urd9pJBqU6fN+/2QdMw==", "$ProjectFolder" },
            { "EjwKLHo37i+UF2Si9iSChO6xQtL18KeyTLILUc2eDf4=", "\\$\\{([^{}\\r\\n]*)\\}" },
            { "UvP4MhJjdPjKm46usItl8Q==", "|" },
            { "ymwliBs9S+wrz2SEWRDgDYvmxzz2TdoILJbEqdHHjfY=", "No name column in data source \"" },
            { "NOmALNqqIDCfBSDgjd+kt1NWiX927JAwWvXVtlGmbr4=", "\"; $Name was left out." },
            { "GxkBfUIAJlj5FzpAIhtuTgTBLwch5vnf5YT80o3Iha4=", "File name column \"" },
            { "+OpTpN+CQs+u4Q1OJTvbPo4DznQEoD8Fpu1cbFm5ksIPa2sH3Lgy4kF0kYJ6Q8fU", "\" was not found in data source \"" },
            { "sU1qpuxEZkKKTo5SU005GJzOEl1bvXz9R33IozI/3C0=", "\"; it was left out of the name." },
            { "CqbmaHXjKUKrVdYaVquk3w==", "Exporter" },
        };

        internal static string AF(string literal)
        {
            return m_texts[literal];
        }
    }
}
