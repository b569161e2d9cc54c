// Example host (plain stand-in for the Unity player): loads a scene, then plays typed commands from standard input.
using System;
using UnityEngine;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            int scene = 0;
            if (args.Length > 0 && (!int.TryParse(args[0], out scene) || scene < 0 || scene > 1))
            {
                Console.Error.WriteLine("usage: Example [0|1]   (0 = Slash, 1 = FPS)");
                return 2;
            }
            Host.Load(scene);
            EngineHost.Frame();
            string line;
            while ((line = Console.ReadLine()) != null)
                Host.Execute(line, Console.Out);
            return 0;
        }
    }
}
