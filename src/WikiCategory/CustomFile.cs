/*
 * Keeps one resume value in config.ini in the working directory, as a line "accontinue = value",
 * and creates per-language log files under a Log folder. SaveConfigFile and LoadConfigFile both
 * create config.ini when it is absent and write through AppendFile. Save truncates and rewrites
 * the file, while Load scans it for the value. File errors in the config methods show a message
 * box, while AppendFile ignores its own.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace WikiCategory
{
    public class CustomFile
    {
        /// <summary>
        /// Writes the resume point to config.ini in the current directory. A missing file is
        /// created holding the argument; an empty argument leaves an existing file untouched.
        /// </summary>
        public static void SaveConfigFile(string accontinue)
        {
            string currentpath = Directory.GetCurrentDirectory();
            // The path depends on the process's current directory, so changing the working
            // directory points these methods at a different config.ini.
            string fullpath = currentpath + "\\config.ini";

            string s = string.Empty;

            if (!File.Exists(fullpath))
            {
                try
                {
                    FileStream f = File.Create(fullpath);
                    f.Close();
                    
                    // For accontinue "abc" the file holds "accontinue = abc", then the string's
                    // own line break and the one WriteLine adds, leaving an empty line at the end.
                    s += "accontinue = " + accontinue + "\r\n";
                    
                    AppendFile(s, fullpath);
                }
                catch
                {
                    MessageBox.Show("Can not create configuration file!", "Error");
                }
            }
            else
            {
                try
                {
                    if (accontinue != "")
                    {
                        // Truncating first matters because AppendFile only appends; without it
                        // each save would add another accontinue line.
                        File.WriteAllText(fullpath, string.Empty);

                        s = "accontinue = " + accontinue + "\r\n";
                        
                        AppendFile(s, fullpath);
                    }
                }
                catch
                {
                    MessageBox.Show("Configuration file is damanged!", "Error");
                }
            }
        }

        /// <summary>
        /// The ref value stays as the caller passed it when the file is missing, unreadable or has
        /// no matching line.
        /// </summary>
        public static void LoadConfigFile(ref string accontinue)
        {
            string currentpath = Directory.GetCurrentDirectory();
            string fullpath = currentpath + "\\config.ini";

            string s = string.Empty;

            if (!File.Exists(fullpath))
            {
                try
                {
                    FileStream f = File.Create(fullpath);
                    f.Close();

                    // A new file gets the key with an empty value, so the next load yields an
                    // empty string after trimming.
                    s += "accontinue = " + "\r\n";

                    AppendFile(s, fullpath);
                }
                catch
                {
                    MessageBox.Show("Can not create configuration file!", "Error");
                }
            }
            else
            {
                try
                {
                    string[] lines = File.ReadAllLines(fullpath);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // The loop does not stop at a match, so if several lines hold the key, the
                        // last one wins.
                        if (lines[i].Contains("accontinue ="))
                        {
                            int index = lines[i].IndexOf("=");
                            // Only the first "=" splits the line: "accontinue = a=b " gives " a=b
                            // ", which is trimmed to "a=b".
                            accontinue = lines[i].Substring(index + 1, lines[i].Length - index - 1);
                            accontinue = accontinue.Trim();
                        }
                    }
                }
                catch
                {
                    MessageBox.Show("Configuration file is damanged!", "Error");
                }
            }
        }

        /// <summary>
        /// Hands the generated name back through fullPath; the bool reports whether a new file was
        /// made.
        /// </summary>
        public static bool CreateLogFile(string language, ref string fullPath)
        {
            string currentpath = Directory.GetCurrentDirectory();

            if (!Directory.Exists("Log"))
                Directory.CreateDirectory("Log");

            // Names have minute resolution: two calls for the same language within one minute get
            // the same path, and the second returns false without touching the file.
            fullPath = currentpath + "\\Log\\Log_" + language + "_" +
                        DateTime.Now.ToString("yyyyMMdd_HHmm", CultureInfo.InvariantCulture) + ".txt";

            if (!File.Exists(fullPath))
            {
                FileStream f = File.Create(fullPath);
                f.Close();

                return true;
            }
            else
                return false;
        }
        
        public static void AppendFile(string s, string fullPath)
        {
            try
            {
                // File.AppendText creates the file when it does not exist, WriteLine adds a line
                // break after s, and any failure is dropped without notice.
                var sw = File.AppendText(fullPath);
                using (sw)
                {
                    sw.WriteLine(s);

                    sw.Close();
                }
            }
            catch
            {
            }
        }
    }
}
