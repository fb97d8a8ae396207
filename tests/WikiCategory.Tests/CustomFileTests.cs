/*
 * Checks round trips through CustomFile's resume-point storage and its log writing, each test
 * working in a fresh random temp directory. The constructor creates that directory and makes it
 * current, and Dispose restores the earlier one, so files the tests write land only under the temp
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace WikiCategory.Tests
{
    // One class, so its tests, which change the current directory, run one at a time.
    public class CustomFileTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory from
        /// before the switch.
        /// </summary>
        readonly string previous = Directory.GetCurrentDirectory();

        public CustomFileTests()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            Directory.SetCurrentDirectory(directory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
        }

        static string Load()
        {
            // Starts non-empty so a test can tell whether LoadConfigFile overwrote it.
            string accontinue = "unset";
            CustomFile.LoadConfigFile(ref accontinue);
            return accontinue;
        }

        [Fact]
        public void SaveThenLoadWithConfigMissingThenPresentKeepsAValueHoldingEquals()
        {
            CustomFile.SaveConfigFile("First");
            Assert.Equal("First", Load());
            // This second save runs once the config file already exists, and the equals sign in
            // the value has to come back intact.
            CustomFile.SaveConfigFile("a=b");
            Assert.Equal("a=b", Load());
        }

        [Fact]
        public void AnEmptyArgumentLeavesTheSavedValue()
        {
            CustomFile.SaveConfigFile("Kept");
            CustomFile.SaveConfigFile("");
            Assert.Equal("Kept", Load());
        }

        [Fact]
        public void CreateLogFileHandsBackTheZeroPaddedPathAndAppendFileAddsLines()
        {
            string path = "";
            DateTime before = DateTime.Now;
            Assert.True(CustomFile.CreateLogFile("en", ref path));
            DateTime after = DateTime.Now;
            // The file name carries the minute, so paths built from the times before and after the
            // call are both accepted in case a minute boundary falls between them.
            Assert.Contains(path, new[] { before, after }.Select(time =>
                Directory.GetCurrentDirectory() + "\\Log\\Log_en_" + time.ToString("yyyyMMdd_HHmm") + ".txt"));
            CustomFile.AppendFile("one", path);
            CustomFile.AppendFile("two", path);
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(path));
        }
    }
}
