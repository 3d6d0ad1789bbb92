// Stand-in for the engine's Application: version, play state and OpenURL (printed and recorded, never opened).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        // Stand-in only: every URL given to OpenURL, in order, for the tests to inspect.
        public static readonly List<string> openedURLs = new List<string>();

        public static string version => "1.0";


        public static void OpenURL(string url)
        {
            lock (openedURLs)
                openedURLs.Add(url);
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }
}
