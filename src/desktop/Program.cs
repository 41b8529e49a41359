/*
 * Creates the game, runs its loop until it exits, then disposes it.
 */
namespace thaums.desktop
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new Game())
                game.Run();
        }
    }
}
