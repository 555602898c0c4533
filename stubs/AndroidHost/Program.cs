// The start's program: installs and launches the app's MainActivity on the phone stand-in, then reads the
// user's commands from standard input and prints the screen after each (see Touch), until quit.
using System;
using AlviLin.Device.Droid;

namespace AlviLin.AndroidHost
{
    public static class Program
    {
        /// <summary>Installs the app and launches its launcher activity, as the phone does when the app's icon is tapped.</summary>
        public static Host Start(string dataFolder = null, string appFolder = null)
        {
            var host = new Host(dataFolder, appFolder);
            host.Install(typeof(Resource));
            host.Launch(new MainActivity());
            return host;
        }

        public static int Main(string[] args)
        {
            var host = Start();
            Console.Write(host.Screen.Show());
            var echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (echo)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                Console.Write(host.Touch.Do(line));
                if (host.Activity.IsFinishing)
                    break;
            }
            host.Stop();
            return 0;
        }
    }
}
