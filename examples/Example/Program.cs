/*
 * Runs each title given after the two language codes through the redirect and title-conversion
 * lookups, printing every result to the console and appending it to a log file. Main first loads
 * the saved resume point and creates the log, whose path lands in the shared log field that Print
 * reads, so Print is only called after CreateLogFile sets it. After each title, that title is
 * saved as the new resume point.
 */
using System;
using System.Linq;
using WikiCategory;

namespace Example
{
    public class Program
    {
        static string log = "";

        static void Print(string line)
        {
            Console.WriteLine(line);
            CustomFile.AppendFile(line, log);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: mono Example.exe SOURCE_LANG TARGET_LANG TITLE...");
                return;
            }
            string source = args[0], target = args[1], accontinue = "";
            CustomFile.LoadConfigFile(ref accontinue);
            CustomFile.CreateLogFile(source, ref log);
            Print("Resume point: " + accontinue);

            foreach (string title in args.Skip(2))
            {
                Print(title);
                Print("  GetRedirect: " + WikiCore.GetRedirect(title, source));
                Print("  GetAllRedirects: " + string.Join(" | ", WikiCore.GetAllRedirects(title, source)));
                Print("  ConvertTitle1: " + WikiCore.ConvertTitle1(title, source, target));
                Print("  ConvertTitle: " + WikiCore.ConvertTitle(title, source, target));
                CustomFile.SaveConfigFile(title);
            }
        }
    }
}
