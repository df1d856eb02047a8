// The host's part: boots the plug-in in the stand-in and plays a script (a file, or standard input).
using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var lines = args.Length > 0 ? File.ReadAllLines(args[0]) : Console.In.ReadToEnd().Split('\n');
            Host.Boot();
            foreach (var line in lines)
                Host.Run(line);
        }
    }
}
