/*
 * Checks INIFile on a temporary file. It covers trimmed, case-insensitive names and typed reads,
 * the empty value and default for a missing file, section or value, and SetValue's write-back and
 * returned old value.
 */
using System.IO;
using JaltaVan.Configuration;
using Xunit;

namespace LinkerClicker.Tests
{
    public class INIFileTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file, and xUnit builds a new instance per test, so each
        /// test starts from its own empty file.
        /// </summary>
        private readonly string path = Path.GetTempFileName();

        [Fact]
        public void ReadsTheProgramsSettingsWithAnyCaseOfNames()
        {
            File.WriteAllLines(path, new[] { "[settings]", " url = http://site/ ", "USERNAME=bob", "AuthDelay=60" });
            INIFile ifile = new INIFile(path);
            Assert.Equal("http://site/", ifile["Settings"]["URL"].Value);
            Assert.Equal("bob", ifile["Settings"]["username"].GetValue<string>("username"));
            Assert.Equal(60, ifile["Settings"]["AuthDelay"].GetValue<int>(900));
        }

        [Fact]
        public void MissingFileSectionOrValueGivesEmptyValueAndTheDefault()
        {
            File.WriteAllLines(path, new[] { "[Other]", "AuthDelay=60", "[Settings]", "URL=" });
            foreach (INIFile ifile in new[] { new INIFile(path + ".missing"), new INIFile(path) })
            {
                Assert.Equal("", ifile["Settings"]["URL"].Value);
                // AuthDelay is only in [Other], so it must not show up in [Settings].
                Assert.Equal(900, ifile["Settings"]["AuthDelay"].GetValue<int>(900));
                Assert.Equal("x", ifile.GetValue("Nowhere", "URL", "x"));
            }
        }

        [Fact]
        public void SetValueWritesTheFileAndReturnsTheValueItReplaced()
        {
            ISettingsStorage storage = new INIFile(path);
            Assert.Equal("", storage.SetValue("Settings", "URL", "http://old/"));
            storage.SetValue("Other", "AuthDelay", "60");
            // A different case finds the same entry, and the stored name keeps its first spelling,
            // URL, as GetValueNames shows.
            Assert.Equal("http://old/", storage.SetValue("settings", "url", "http://new/"));
            ISettingsStorage reread = new INIFile(path);
            Assert.Equal("http://new/", reread.GetValue("Settings", "URL", "x"));
            Assert.Equal(new[] { "URL" }, reread.GetValueNames("Settings"));
            Assert.Equal(new[] { "Settings", "Other" }, reread.GetSectionNames(null));
        }
    }
}
