// Part of the iRSDKSharp stand-in: reads one value out of the session YAML by the SDK's path
// syntax, e.g. "WeekendInfo:SeriesID:" or "DriverInfo:Drivers:CarIdx:{5}UserID:".
using System.Text.RegularExpressions;

namespace iRSDKSharp
{
    public static class YamlParser
    {
        /// <summary>
        /// The trimmed value text at path, quotes kept, or null where the path is not found. Each
        /// key is looked for inside the block of the one before it (the first at any depth);
        /// "Key:{v}" picks the list entry whose Key is v, and the next key is read in that entry.
        /// </summary>
        public static string Parse(string yaml, string path)
        {
            string[] lines = yaml.Replace("\r", "").Split('\n');
            MatchCollection tokens = Regex.Matches(path, @"([^:{}]+):|\{([^}]*)\}");
            int from = 0, to = lines.Length, minDepth = 0;
            string found = null;
            for (int t = 0; t < tokens.Count; t++)
            {
                string key = tokens[t].Groups[1].Value;
                string want = t + 1 < tokens.Count && !tokens[t + 1].Groups[1].Success ? tokens[t + 1].Groups[2].Value : null;
                int j = from;
                while (j < to && !(Key(lines[j]) == key && Depth(lines[j]) >= minDepth && (want == null || Value(lines[j]).Trim('"') == want)))
                {
                    j++;
                }
                if (j >= to)
                {
                    return null;
                }
                found = Value(lines[j]);
                int depth = Depth(lines[j]);
                if (want == null)
                {
                    from = j + 1;
                    to = BlockEnd(lines, j + 1, to, l => Depth(l) <= depth);
                    minDepth = depth + 1;
                }
                else
                {
                    t++;
                    while (from < j && !(IsEntry(lines[j]) && Depth(lines[j]) == depth))
                    {
                        j--;
                    }
                    from = j;
                    to = BlockEnd(lines, j + 1, to, l => Depth(l) < depth || (IsEntry(l) && Depth(l) == depth));
                    minDepth = depth;
                }
            }
            return found;
        }

        private static int BlockEnd(string[] lines, int start, int to, System.Func<string, bool> ends)
        {
            while (start < to && (lines[start].Trim() == "" || !ends(lines[start])))
            {
                start++;
            }
            return start;
        }

        private static bool IsEntry(string line)
        {
            return line.TrimStart().StartsWith("- ");
        }

        /// <summary>
        /// Column where the line's key starts, after any "- " list marker.
        /// </summary>
        private static int Depth(string line)
        {
            string rest = line.TrimStart();
            int depth = line.Length - rest.Length;
            return rest.StartsWith("- ") ? depth + 2 + (rest.Length - 2 - rest.Substring(2).TrimStart().Length) : depth;
        }

        private static string Key(string line)
        {
            string rest = line.Trim();
            if (rest.StartsWith("- "))
            {
                rest = rest.Substring(2).TrimStart();
            }
            int colon = rest.IndexOf(':');
            return colon < 0 ? null : rest.Substring(0, colon);
        }

        private static string Value(string line)
        {
            return line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
