/*
 * Reads one value from an INI text file: Read rescans the file on each call, remembers the latest
 * [section] header, and returns the trimmed text after '=' on the first line of that section whose
 * trimmed key matches.
 */
using System;
using System.IO;

namespace PriraLia
{
    /// <summary>讀取 INI 檔: [section] 下的 key=value</summary>
    public class INIFile
    {
        private readonly string path;

        public INIFile(string path)
        {
            this.path = path;
        }

        public string Read(string section, string key)
        {
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (current == section && line.IndexOf('=') > 0
                         && line.Substring(0, line.IndexOf('=')).Trim() == key)
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            // An absent section or key yields an empty string, not null.
            return "";
        }
    }
}
