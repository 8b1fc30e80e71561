using Microsoft.Xna.Framework;
using XNAsteroids;

namespace XNAsteroids
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns.
            using (Game game = new XNAsteroids())
            {
                // Run blocks here, looping update and draw until the game exits.
                game.Run();
            }
        }
    }
}
