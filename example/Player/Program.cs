// The host's part: the program. Starts the app on UI_Login, runs frames (~30 a second) and plays the
// commands typed on standard input, one a line, between frames (see Game.Exec).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = "PlayerData";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
            }
            Game.Boot(data);
            Game.Load("UI_Login");

            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool eof = false;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
                eof = true;
            });
            reader.IsBackground = true;
            reader.Start();

            while (!Host.QuitRequested)
            {
                bool end = eof;
                if (lines.TryDequeue(out string command))
                {
                    if (!Game.Exec(command))
                    {
                        break;
                    }
                }
                else if (end)
                {
                    break;
                }
                Game.Tick();
            }
            Application.Quit(); // Unity calls OnApplicationQuit when the app closes
            Console.Out.Flush();
            Environment.Exit(0);
        }
    }
}
