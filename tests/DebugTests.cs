/*
 * Checks the debug keys on the start screen. F1 toggles an overlay listing entity count, collision
 * tests, FPS, each wizard's position and platform labels. F2 slows the simulation to a tenth,
 * measured through a moving platform. F3 flips vertical sync on the graphics device manager. Each
 * key is pressed a second time to show that it toggles back.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using thaums.Entities;
using Xunit;

namespace thaums.Tests
{
    [Collection("Game")]
    public class DebugTests
    {
        readonly GameFixture fixture;

        public DebugTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void F1ShowsTheOverlayF2SlowsTimeF3TogglesVsync()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                game.Press(Keys.F1);
                game.Step();
                Assert.True(game.State.DebugOverlay);
                // Joined with newlines so that a wizard's title can be matched together with the X
                // line that follows it.
                var text = string.Join("\n", game.UIText);
                Assert.Contains($"Simulation entities: {game.AllEntities.Count}", text);
                Assert.Contains("Collision tests: ", text);
                Assert.Contains("FPS: ", text);
                Assert.Contains($"{game.State.RunCharacters[0]}\nX: ", text);
                Assert.Contains("Platform('battlefield-platform-1@281x535')", text);
                game.Press(Keys.F1);
                Assert.False(game.State.DebugOverlay);

                // A platform on a track moves every frame, so its distance per step measures the
                // simulation speed.
                var platform = game.AllEntities.OfType<Platform>().First(p => p.Track != null);
                game.Step();
                var before = platform.Location;
                game.Step();
                var normal = (platform.Location - before).Length();
                game.Press(Keys.F2);
                before = platform.Location;
                game.Step();
                // The same 1/60 s step now moves the platform a tenth as far, for example 5 px
                // becomes 0.5 px, within 0.01.
                Assert.Equal(normal / 10, (platform.Location - before).Length(), 0.01f);
                game.Press(Keys.F2);
                Assert.False(game.State.DebugSlowTime);

                // Read by reflection from the private field declared on the Game class.
                var gdm = game.Field<GraphicsDeviceManager>("gdm");
                var vsync = gdm.SynchronizeWithVerticalRetrace;
                game.Press(Keys.F3);
                // The assertions compare against the starting value, so they hold whichever way
                // vsync began.
                Assert.NotEqual(vsync, gdm.SynchronizeWithVerticalRetrace);
                game.Press(Keys.F3);
                Assert.Equal(vsync, gdm.SynchronizeWithVerticalRetrace);
            });
        }
    }
}
