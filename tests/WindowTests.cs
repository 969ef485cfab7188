/*
 * Checks the window's XAML bindings against member names found by regex in the view models'
 * sources, and the round trip of recent hex files through HexFileIni.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Flasher.Helper;
using Xunit;

namespace Flasher.Tests
{
    /// <summary>
    /// The window's parts that run here: its bindings against the view models' source,
    /// and the recent hex files kept in the INI file.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Four levels up from the test output folder, then into the user interface project's src.
        /// </summary>
        private static readonly string source = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "003_FlasherUserInterface", "src");

        [Fact]
        public void EveryBindingNamesAMemberAndEveryCommandHasAHandler()
        {
            string code = string.Concat(Directory.GetFiles(source, "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
            // Matches public Type Name followed by { or end of line, which catches properties and
            // fields but no methods, since a name followed by ( does not match.
            var members = Regex.Matches(code, @"public [\w\[\]<>]+ (\w+)\s*(\{|$)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToHashSet();

            foreach (string xaml in Directory.GetFiles(Path.Combine(source, "Views"), "*.xaml"))
            {
                foreach (Match binding in Regex.Matches(File.ReadAllText(xaml), @"(\w+)=""\{Binding ([\w.]+)"))
                {
                    // Each part of a dotted path must be declared somewhere, not necessarily on
                    // the same type.
                    foreach (string member in binding.Groups[2].Value.Split('.'))
                    {
                        Assert.Contains(member, members);
                    }
                    if (binding.Groups[1].Value == "Command")
                    {
                        // A Command binding also needs an assignment of the form Name = new
                        // RelayCommand(handler).
                        Assert.Matches(binding.Groups[2].Value + @" = new RelayCommand\(\w+\)", code);
                    }
                }
            }
        }

        [Fact]
        public void RecentFilesAreKeptInTheIniFile()
        {
            // A new folder under temp, with the Data folder not created beforehand.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Data", "Setting.ini");
            var ini = new HexFileIni(path);
            ini.Write("1", @"C:\Firmware\a.hex");
            ini.Write("State", "1");
            ini.Write("State", "2");

            var again = new HexFileIni(path);
            Assert.Equal(@"C:\Firmware\a.hex", again.Read("1"));
            Assert.Equal("2", again.Read("State"));
            // An absent key reads as an empty string and is reported as missing.
            Assert.Equal("", again.Read("2"));
            Assert.False(again.KeyExists("2"));
            again.DeleteKey("State");
            // The first instance sees the deletion made through the second, so reads go to the
            // file.
            Assert.False(ini.KeyExists("State"));
            Assert.True(ini.KeyExists("1"));
        }
    }
}
