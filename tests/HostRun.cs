// Boots the example host once for the test run and plays script lines, returning what they print.
using System;
using System.IO;
using Example;

namespace TheCosmospectre.Tests
{
    public static class HostRun
    {
        public static readonly string BootOutput;

        static HostRun()
        {
            // A fresh temp folder for each run keeps saved options from one run out of the next.
            OptionInterface.ConfigFolder = Path.Combine(Path.GetTempPath(), "cosmospectre-tests-" + Guid.NewGuid());
            // The static constructor runs once, so the host boots once for all tests and its log
            // is kept here.
            BootOutput = Capture(Host.Boot);
        }

        public static string Play(params string[] lines) => Capture(() =>
        {
            foreach (var line in lines)
                Host.Run(line);
        });

        public static Player Player => Host.game.Players[0].realizedCreature as Player;

        /// <summary>
        /// Redirects Console.Out, where Debug prints, and restores it in finally even if the action
        /// throws.
        /// </summary>
        private static string Capture(Action action)
        {
            var writer = new StringWriter();
            var old = Console.Out;
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }
    }
}
