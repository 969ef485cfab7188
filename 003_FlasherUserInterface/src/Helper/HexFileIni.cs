using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flasher.Helper
{
    /// <summary>
    /// Keys and values of the one section of an INI file, e.g. the recent hex files.
    /// </summary>
    public class HexFileIni
    {
        private const string Section = "[HexFiles]";
        private readonly string path;

        /// <summary>
        /// Property -> Constructor: the INI file at this path; its folder is created.
        /// </summary>
        /// <param name="iniPath"> Send the INI file path as string </param>
        public HexFileIni(string iniPath)
        {
            path = iniPath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        /// <summary>
        /// Method -> Read the value of the key; "" when it is absent.
        /// </summary>
        public string Read(string key)
        {
            string value;
            return ReadSection().TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Method -> Write the value of the key.
        /// </summary>
        public void Write(string key, string value)
        {
            Dictionary<string, string> section = ReadSection();
            section[key] = value;
            WriteSection(section);
        }

        /// <summary>
        /// Method -> True when the key exists.
        /// </summary>
        public bool KeyExists(string key)
        {
            return ReadSection().ContainsKey(key);
        }

        /// <summary>
        /// Method -> Delete the key.
        /// </summary>
        public void DeleteKey(string key)
        {
            Dictionary<string, string> section = ReadSection();
            section.Remove(key);
            WriteSection(section);
        }

        private Dictionary<string, string> ReadSection()
        {
            var section = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path).Skip(1).Where(l => l.Contains("=")))
                {
                    int split = line.IndexOf('=');
                    section[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
            return section;
        }

        private void WriteSection(Dictionary<string, string> section)
        {
            File.WriteAllLines(path, new[] { Section }.Concat(section.Select(entry => entry.Key + "=" + entry.Value)));
        }
    }
}
