/*
 * Tests for the terrain carving and spell collisions, each run through the shared game fixture:
 * start a screen, place a spell entity beside a platform or wizard, step the game a few frames,
 * then inspect the results. The results checked include platform collision bits, the platform's
 * mask texture, its render target, the display list and which wizards remain in the run.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Content;
using thaums.Render;
using thaums.Entities;
using Xunit;

namespace thaums.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another and hands them the same
    /// GameFixture, so these tests never touch the game at the same time.
    /// </summary>
    [Collection("Game")]
    public class TerrainTests
    {
        readonly GameFixture fixture;

        public TerrainTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AnExplosionCarvesThePlatformsCollisionBitsAndImageWithAFringeAndTheDamagedMovingPlatformPulses()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                var platform = game.AllEntities.OfType<Platform>().Single(p => p.Texture == Textures.ForegroundPlatform1);
                // Pixel arrays are row-major, so this is the index of the first pixel in row 20,
                // and row + 25 is pixel (25, 20).
                var row = 20 * platform.Size.X;
                Assert.Equal(255, platform.CollisionBits[row + 25]);
                Assert.Equal(ShaderEffect.None.PackedValue, platform.GetDisplayList().Single().ShaderEffect.PackedValue);

                // Its right edge 50 units into the platform, clear of the wizard standing on it.
                var wizard = game.State.RunTeams[0].Children[0];
                // With the cut ending at x = 50, pixel 25 falls inside it, while pixel 150 lies
                // 100 units beyond it and must stay solid.
                game.State.AddEntity(new Explosion(wizard) { Location = platform.Location + new Vector2(50 - 128, -44) });
                // Two steps give the explosion time to apply its cut to the bits, the mask and the
                // image.
                game.Step(2);

                var mask = new Color[platform.Size.X * platform.Size.Y];
                platform.Mask.GetData(mask);
                var image = new Color[mask.Length];
                // Gets the rendered image from the game's maskBuffers list through the fixture's
                // Field helper, using the platform's Index.
                game.Field<List<RenderTarget2D>>("maskBuffers")[platform.Index].GetData(image);
                Assert.Equal(0, platform.CollisionBits[row + 25]);
                Assert.Equal(0, mask[row + 25].A);
                Assert.Equal(0, image[row + 25].A);
                Assert.Equal(255, platform.CollisionBits[row + 150]);
                Assert.Equal(255, image[row + 150].A);
                // The cut's edge glows in the fringe colour.
                Assert.Contains(new Color(255, 204, 76), image.Skip(row + 45).Take(12));
                // The cast to Color exposes the packed effect, whose alpha holds the effect type,
                // so a white colour with alpha (int)EffectType.Pulse means pulsing.
                Assert.Equal(new Color(255, 255, 255, (int)EffectType.Pulse), (Color)platform.GetDisplayList().Single().ShaderEffect);
                Assert.Contains(wizard, game.State.RunCharacters);
            });
        }

        [Fact]
        public void FireballExplodesOnAWizardAndItsExplosionKillsButSparesTheCaster()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                var caster = game.State.RunTeams[0].Children[0];
                var target = game.State.RunTeams[1].Children[0];
                game.State.AddEntity(new Fireball(caster) { Location = target.Location + new Vector2(10, 10) });
                // The second fireball starts on its own caster, and the check below expects it to
                // survive, so a fireball does not explode on the wizard who cast it.
                game.State.AddEntity(new Fireball(caster) { Location = caster.Location + new Vector2(10, 10) });
                game.Step(3);

                Assert.DoesNotContain(target, game.State.RunCharacters);
                Assert.DoesNotContain(target, game.State.RunTeams[1].Children);
                Assert.Contains(caster, game.State.RunCharacters);
                // Only the fireball on the target explodes, and that explosion keeps its caster as
                // CastBy.
                var explosion = Assert.Single(game.AllEntities.OfType<Explosion>());
                Assert.Same(caster, explosion.CastBy);
                Assert.Single(game.AllEntities.OfType<Fireball>());
            });
        }

        [Fact]
        public void FireballExplodesOnTerrain()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                var caster = game.State.RunTeams[0].Children[0];
                game.State.AddEntity(new Fireball(caster) { Location = new Vector2(1700, 640), Velocity = new Vector2(0, 300) });
                game.Step(5);

                Assert.Empty(game.AllEntities.OfType<Fireball>());
                var explosion = Assert.Single(game.AllEntities.OfType<Explosion>());
                // Starting at y = 640 and falling at 300, the explosion must end with a Y between
                // 580 and 610, close to where it touched the terrain.
                Assert.InRange(explosion.Location.Y, 640 - 60, 660 - 50);
            });
        }

        [Fact]
        public void FastSpellCarvesItsWholePathThroughTheTerrain()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                // The ground is taken to be the only platform without a Track; Single fails if
                // there are zero or several.
                var ground = game.AllEntities.OfType<Platform>().Single(p => p.Track == null);
                var caster = game.State.RunTeams[0].Children[0];
                // 20 units a frame, through the ground's inside.
                game.State.AddEntity(new LightningBolt(caster) { Location = ground.Location + new Vector2(200, 200), Velocity = new Vector2(1200, 0) });
                game.Step(8);

                // Row 204 is 4 units below the bolt's starting height of 200, so it lies inside
                // the carved band.
                var row = 204 * ground.Size.X;
                // A hundred pixels along the path, x from 210 to 309, must be cleared. At 20 units
                // a frame over 8 steps, that shows the cut covers every frame's stretch of the
                // path and not only the endpoints.
                Assert.All(Enumerable.Range(210, 100), x => Assert.Equal(0, ground.CollisionBits[row + x]));
                // Pixel 190 is before the bolt's start, so it must not be carved.
                Assert.Equal(255, ground.CollisionBits[row + 190]);
            });
        }

        [Fact]
        public void LightningBoltKillsTheWizardsItTouchesButNotItsCasterAndFliesOn()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                var caster = game.State.RunTeams[0].Children[0];
                var target = game.State.RunTeams[1].Children[0];
                var bolt = new LightningBolt(caster) { Location = target.Location + new Vector2(10, 10), Velocity = new Vector2(0, -100) };
                game.State.AddEntity(bolt);
                game.State.AddEntity(new LightningBolt(caster) { Velocity = new Vector2(0, -100) });
                game.Step(2);

                Assert.DoesNotContain(target, game.State.RunCharacters);
                Assert.Contains(caster, game.State.RunCharacters);
                // The bolt is still in play after the kill, and unlike the fireball it leaves no
                // explosion behind.
                Assert.Contains(bolt, game.AllEntities);
                Assert.Empty(game.AllEntities.OfType<Explosion>());
                // The bolt draws as a trail of ten copies back along its flight.
                Assert.Equal(new Vector2(0, 90), bolt.GetDisplayList().Last().Offset);
            });
        }
    }
}
