using System.Linq;
using Microsoft.Xna.Framework;
using thaums.Entities;
using Xunit;

namespace thaums.Tests
{
    [Collection("Game")]
    public class TerrainTests
    {
        readonly GameFixture fixture;

        public TerrainTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AnExplosionCarvesThePlatformsCollisionBitsAndMaskAfterTheNextDraw()
        {
            fixture.Do(game =>
            {
                game.Begin(GameMode.BeginStartScreen);
                var ground = game.AllEntities.OfType<Platform>().Single(p => p.Track == null);
                var column = (int)(1700 - ground.Location.X);
                Assert.Equal(255, ground.CollisionBits[100 * ground.Size.X + column]);

                var wizard = game.State.RunTeams[0].Children[0];
                game.State.AddEntity(new Explosion(wizard) { Location = new Vector2(1700 - 64, ground.Location.Y + 36) });
                game.Step(2);

                var mask = new Color[ground.Size.X * ground.Size.Y];
                ground.Mask.GetData(mask);
                var image = new Color[mask.Length];
                game.Field<System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.RenderTarget2D>>("maskBuffers")[ground.Index].GetData(image);
                var inside = 100 * ground.Size.X + column;
                var outside = 100 * ground.Size.X + column - 200;
                Assert.Equal(0, ground.CollisionBits[inside]);
                Assert.Equal(0, mask[inside].A);
                Assert.Equal(0, image[inside].A);
                Assert.Equal(255, ground.CollisionBits[outside]);
                Assert.Equal(255, image[outside].A);
                // The cut's edge glows in the fringe colour.
                Assert.Equal(new Color(255, 204, 76), image[100 * ground.Size.X + column - 66]);
            });
        }
    }
}
