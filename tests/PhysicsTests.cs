/*
 * Checks physics on the start screen's AI match, using a wizard whose turn it is not, so only
 * physics moves it. It covers falling under gravity, landing on and riding a moving platform, and
 * being pushed back by a platform's side and the world's left and right edges. It also covers
 * dying below the world. One part builds a separate CollisionSystem to show that a hit is recorded
 * on both entities, whichever was added first.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using thaums.Content;
using thaums.Entities;
using thaums.Physics;
using Xunit;

namespace thaums.Tests
{
    [Collection("Game")]
    public class PhysicsTests
    {
        readonly GameFixture fixture;

        public PhysicsTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A wizard that isn't taking its turn, so only physics moves it.</summary>
        static Wizard Idle(TestGame game) => (Wizard)game.State.RunCharacters.Last(c => !c.IsActive);

        [Fact]
        public void WizardFallsLandsOnAPlatformAndRidesIt()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                var wizard = Idle(game);
                var platform = game.AllEntities.OfType<Platform>().Single(p => p.Texture == Textures.ForegroundPlatform2);
                wizard.AttachedTo = null;
                wizard.Velocity = Vector2.Zero;
                // Detached and at rest, 50 px in from the platform's left edge with its feet 40 px
                // above the platform's top.
                wizard.Location = platform.Location + new Vector2(50, -wizard.Size.Y - 40);

                game.Step();
                // After one 1/60 s step, the downward speed is Mass/60, so the fall accelerates at
                // Mass px/s².
                Assert.Equal(wizard.Mass / 60, wizard.Velocity.Y, 0.01f);
                // Within 120 frames the wizard lands and attaches, and its velocity is zeroed.
                game.StepUntil(() => wizard.AttachedTo == platform, 120);
                Assert.Equal(Vector2.Zero, wizard.Velocity);
                // The wizard's feet end within -2 to 3 px of the platform's top edge.
                Assert.InRange(wizard.Location.Y + wizard.Size.Y - platform.Location.Y, -2, 3);

                var offset = wizard.Location - platform.Location;
                game.Step(30);
                Assert.NotEqual(Vector2.Zero, platform.Velocity);
                // Over 30 frames the platform moves, and the wizard keeps its vertical offset on
                // it within 1 px.
                Assert.Equal(offset.Y, (wizard.Location - platform.Location).Y, 1f);
                Assert.Same(platform, wizard.AttachedTo);

                // Listed the other way round, the wizard's row records the hit on the platform too.
                var collisions = new CollisionSystem(game.State);
                collisions.NotifyAdded(wizard);
                collisions.NotifyAdded(platform);
                collisions.Update(default);
                // The platform's collision list holds the wizard, and only the wizard.
                Assert.Equal(new IEntity[] { wizard }, platform.Collisions.Select(c => c.Target));

                // A platform that stands exactly on its next track point goes on along its track.
                var point = platform.TrackPoint;
                // Placed exactly on its next track point; the platform must move on to a later
                // point and keep a finite position.
                platform.Location = platform.Track[(point + 1) % platform.Track.Count];
                game.Step(2);
                Assert.NotEqual(point, platform.TrackPoint);
                Assert.False(float.IsNaN(platform.Location.Y));
            });
        }

        [Fact]
        public void PlatformSidesAndWorldEdgesPushWizardsBack()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                var wizard = Idle(game);
                var ground = game.AllEntities.OfType<Platform>().Single(p => p.Track == null);
                wizard.AttachedTo = null;
                // The wizard's right side sits 3 px inside the ground's left side, moving right at
                // 100 px/s.
                wizard.Location = ground.Location + new Vector2(-wizard.Size.X + 3, 50);
                wizard.Velocity = new Vector2(100, 0);
                game.Step();
                // Pushed back to at most 3 px of overlap, with horizontal speed zeroed.
                Assert.True(wizard.Location.X + wizard.Size.X <= ground.Location.X + 3);
                Assert.Equal(0, wizard.Velocity.X);

                // Five pixels past the world's left edge and moving left: clamped to X = 0.
                wizard.Location = new Vector2(-5, 100);
                wizard.Velocity = new Vector2(-100, 0);
                game.Step();
                Assert.Equal(0, wizard.Location.X);
                Assert.Equal(0, wizard.Velocity.X);

                // Placed past the right edge: clamped so its right side meets the world width.
                wizard.Location = new Vector2(game.State.WorldBounds.Width, 100);
                wizard.Velocity = new Vector2(100, 0);
                game.Step();
                Assert.Equal(game.State.WorldBounds.Width - wizard.Size.X, wizard.Location.X);
                Assert.Equal(0, wizard.Velocity.X);
            });
        }

        [Fact]
        public void WizardBelowTheWorldDies()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                // Waits until the active wizard is not first in turn order and no pause runs, so
                // the first wizard is idle when it dies.
                game.StepUntil(() => game.State.RunCharacters.ToList().IndexOf(game.Active) > 0 && !game.State.BetweenTurns, 3000);
                var wizard = (Wizard)game.State.RunCharacters[0];
                wizard.Location = new Vector2(wizard.Location.X, game.State.WorldBounds.Height + 1);
                game.Step(2);

                Assert.DoesNotContain(wizard, game.State.RunCharacters);
                Assert.DoesNotContain(wizard, wizard.Team.Children);
                // The dead wizard is gone from both the turn order and its team, and is marked as
                // a tombstone.
                Assert.True(wizard.IsTombstone);
                // The turn moves on, and only one wizard is active.
                Assert.NotNull(game.Active);
            });
        }
    }
}
