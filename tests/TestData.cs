using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// the tests share the working folder and the X display
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AllPrograms.Tests
{
    static class TestData
    {
        // where the shortcuts in Data point; Mono does not fold case, so it is lowercase
        public const string Dir = "/tmp/allprograms-tests";

        public static string Lnk(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name + ".lnk");
        }

        /// <summary>
        /// Makes Dir anew with the script that launch.lnk starts and an empty Programs folder, and
        /// works in Dir, where both Start Menus resolve under Mono. Returns the Programs folder.
        /// </summary>
        public static string Setup()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir + "/Programs");
            File.WriteAllText(Dir + "/launch.exe", "#!/bin/sh\necho \"$@\" > launched.txt\n");
            Process.Start("chmod", "+x " + Dir + "/launch.exe").WaitForExit();
            Environment.CurrentDirectory = Dir;
            return Dir + "/Programs";
        }

        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }
}
