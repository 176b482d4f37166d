using System;

namespace NezBomber
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only the first argument is used as the server address; any others are ignored.
            if (args.Length > 0)
                NezBomber.serverIP = args[0];   // where the server runs

            using (var game = new NezBomber())
                game.Run();
        }
    }
}
