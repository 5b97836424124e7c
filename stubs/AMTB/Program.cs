// Stand-in for the Task Builder (AMTB.exe), another program that the library starts to edit a
// task's steps (not available here). It reads the params file named by /paramsfilename and the AML
// file that the params file names, prints what it opened, and stays open until it is ended or the
// program that started it ends.
using System;
using System.IO;
using System.Threading;

namespace AMTB
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int index = Array.IndexOf(args, "/paramsfilename");
            if (index < 0 || index + 1 >= args.Length)
            {
                Console.Error.WriteLine("AMTB: usage: AMTB /paramsfilename <file>");
                return 1;
            }

            // The params file holds the AML file, then /cm, then switches each followed by its value.
            string[] parameters = File.ReadAllLines(args[index + 1]);
            string amlFile = parameters[0];
            string taskName = Value(parameters, "/cmtaskname");
            string taskID = Value(parameters, "/remotetaskguid");
            int amlLines = File.ReadAllLines(amlFile).Length;
            Console.WriteLine("AMTB: opened task \"{0}\" ({1}), {2} AML lines in {3}", taskName, taskID, amlLines, amlFile);

            // Where there is no /proc, it stays open until it is ended; otherwise also until the
            // program that started it ends and it is handed to another parent.
            int parentID = ParentProcessID();
            if (parentID == 0)
                Thread.Sleep(Timeout.Infinite);
            while (ParentProcessID() == parentID)
            {
                Thread.Sleep(500);
            }
            return 0;
        }

        private static string Value(string[] parameters, string name)
        {
            int index = Array.IndexOf(parameters, name);
            return index >= 0 && index + 1 < parameters.Length ? parameters[index + 1] : string.Empty;
        }

        /// <summary>
        /// The ID of the process that started this one, from /proc; 0 where /proc is not there.
        /// </summary>
        private static int ParentProcessID()
        {
            try
            {
                string stat = File.ReadAllText("/proc/self/stat");
                return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            catch (IOException)
            {
                return 0;
            }
        }
    }
}
