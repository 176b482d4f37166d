using System;

namespace NezBomber
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (var game = new NezBomber())
                game.Run();
        }
    }
}
