/*
 * Starts AppKit, then runs the game and disposes it when Run returns.
 */
using AppKit;
using Foundation;

namespace thaums.mac
{
    static class Program
    {
        static void Main(string[] args)
        {
            NSApplication.Init();

            using (var game = new Game())
                game.Run();
        }
    }
}
