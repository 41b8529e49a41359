/*
 * Checks matches on the shared game. It covers how Host Game drafts and places the two teams, a
 * keyboard player's move and fireball, a whole AI turn, the roster UI, and how a wiped team ends a
 * hosted match or restarts the AI match behind the start screen. It also checks that sounds play
 * only in a hosted match. Each test steps frames of 1/60 s through the fixture's Do and reads
 * private game state by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using thaums.Action;
using thaums.Content;
using thaums.Entities;
using thaums.Render;
using Xunit;

namespace thaums.Tests
{
    [Collection("Game")]
    public class MatchTests
    {
        readonly GameFixture fixture;

        public MatchTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Spells in flight are found as the entities that implement IReactive.
        /// </summary>
        static IEnumerable<IReactive> Spells(TestGame game) => game.AllEntities.OfType<IReactive>();

        [Fact]
        public void HostGameDraftsTwoCabalsWithTeamOneOnTheKeyboardAndAlternatingTurns()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                game.Press(Keys.Enter);

                var teams = game.State.RunTeams;
                Assert.Equal(GameMode.RunGame, game.State.Mode);
                // Team one goes to the keyboard player; team two has no controller and is played
                // by the AI.
                Assert.Equal(PlayerIndex.One, teams[0].Controller);
                Assert.Null(teams[1].Controller);
                Assert.NotEqual(teams[0].Name, teams[1].Name);
                foreach (var team in teams)
                {
                    // Each team is named after a cabal template, and all three of its wizards
                    // carry titles from that cabal's member list.
                    var cabal = Team.Templates.Single(c => c.Name == team.Name);
                    Assert.Equal(3, team.Children.Select(w => w.Title).Intersect(cabal.Members).Count());
                }
                // Spawn X positions are compared after sorting, each within 10 px, so the order of
                // wizards inside a team does not matter.
                Assert.Equal(new[] { 380f, 650, 930 }, teams[0].Children.Select(w => w.Location.X).OrderBy(x => x), new ToleranceComparer(10));
                Assert.Equal(new[] { 920f, 1200, 1450 }, teams[1].Children.Select(w => w.Location.X).OrderBy(x => x), new ToleranceComparer(10));
                var order = game.State.RunCharacters;
                Assert.Equal(6, order.Count);
                // Turn order alternates teams: no two neighbours among the six wizards share a
                // team.
                Assert.All(Enumerable.Range(1, 5), i => Assert.NotSame(order[i - 1].Team, order[i].Team));
            });
        }

        [Fact]
        public void PlayersTurnMovesTheWizardCastsAFireballAndPausesUntilTheSpellIsGone()
        {
            fixture.Do(game =>
            {
                game.HostGame();
                var wizard = game.Active;
                // On open ground, whatever the AI's spells did to the platforms.
                wizard.AttachedTo = null;
                // Placed away from the platforms, so the walk below is not carried along by a
                // moving one.
                wizard.Location = new Vector2(150, 550);
                game.Step(10);
                var x = wizard.Location.X;

                game.Hold(Keys.Right);
                game.Step(5);
                // Holding Right sets a walking speed of 400 px/s. Over 5 frames that alone is
                // about 33 px, which clears the 20 px check.
                Assert.Equal(400, wizard.Velocity.X);
                Assert.True(wizard.Location.X > x + 20);

                // One frame with A held casts a fireball, which flies right at 600 px/s.
                game.Hold(Keys.A);
                game.Step();
                game.Release(Keys.A);
                game.Release(Keys.Right);
                var fireball = Assert.IsType<Fireball>(Spells(game).Single());
                Assert.Same(wizard, fireball.CastBy);
                Assert.Equal(600, fireball.Velocity.X);
                // The fireball's trail is a particle emitter attached to it.
                var trail = game.AllEntities.OfType<ParticleEmitter>().Single(e => e.AttachedTo == fireball);
                // The pause between turns starts as soon as the spell is cast.
                Assert.True(game.State.BetweenTurns);

                game.Step(5);
                // While the spell is alive, PauseFactor is below 1. After it is gone, PauseFactor
                // is back at exactly 1.
                Assert.True(game.State.PauseFactor < 1);
                Assert.NotEmpty(trail.DisplayList);

                game.StepUntil(() => !game.State.BetweenTurns);
                Assert.Empty(Spells(game));
                Assert.Equal(1, game.State.PauseFactor);
                // One more step hands the turn to the next wizard.
                game.Step();
                Assert.NotSame(wizard, game.Active);
            });
        }

        [Fact]
        public void AIWizardWandersThenCastsWithinThreeSecondsAndPassesTheTurn()
        {
            fixture.Do(game =>
            {
                // A whole AI turn: from the end of one cast to the next cast. A wizard that
                // wanders off its platform and falls loses its turn: then watch another.
                game.StartScreen();
                // Declared outside the retry loop so that the last attempt's values remain for the
                // assertions below.
                IActive wizard;
                HashSet<Vector2> directions;
                int frames;
                for (var tries = 0; ; tries++)
                {
                    // Waits for any cast and for its pause to end, so the watched turn starts from
                    // its first frame.
                    game.StepUntil(() => Spells(game).Any());
                    game.StepUntil(() => !game.State.BetweenTurns && !Spells(game).Any());
                    game.Step();
                    wizard = game.Active;
                    directions = new HashSet<Vector2>();
                    // Gives the new active wizard up to 200 frames, about 3.3 s, to cast, and
                    // records each distinct velocity it takes on the way.
                    for (frames = 0; frames < 200 && !Spells(game).Any(); frames++)
                    {
                        game.Step();
                        directions.Add(wizard.Velocity);
                    }
                    // Only a cast by the watched wizard counts. Otherwise another turn is watched,
                    // up to six attempts in all.
                    if (Spells(game).Any(s => s.CastBy == wizard))
                        break;
                    Assert.True(tries < 5);
                }

                // 29 to 181 frames is about half a second to three seconds at 60 fps, with one
                // frame of slack at each end.
                Assert.InRange(frames, 29, 181);
                // More than two distinct velocities shows the wizard wandered instead of only
                // standing still.
                Assert.True(directions.Count > 2);
                Assert.Same(wizard, Spells(game).First().CastBy);
                game.StepUntil(() => !game.State.BetweenTurns);
                game.Step();
                Assert.NotSame(wizard, game.Active);

                // Either spell may be cast.
                game.StepUntil(() => game.AllEntities.OfType<LightningBolt>().Any(), 3000);
                game.StepUntil(() => game.AllEntities.OfType<Fireball>().Any(), 3000);
            });
        }

        [Fact]
        public void RosterListsEveryWizardInTurnOrderAndFramesTheActiveOneWithItsSprite()
        {
            fixture.Do(game =>
            {
                game.HostGame();
                game.Step();

                var names = game.State.RunCharacters.Select(c => c.Title);
                // The Choco18 texts are exactly the wizard titles, in turn order.
                Assert.Equal(names, game.UI.Where(c => c.Type == CommandType.DrawText && c.CommandParam1 == Fonts.Choco18).Select(c => c.CommandParam2));
                // The roster draws exactly one image, the active wizard's sprite, untinted.
                var sprite = Assert.Single(game.UI, c => c.Type == CommandType.DrawImage);
                Assert.Equal(Textures.Wiz1, sprite.CommandParam1);
                Assert.Equal(Color.White, (Color)sprite.ShaderEffect);
                // The active entry is framed by a box in the highlight colour.
                Assert.Contains(game.UI, c => c.Type == CommandType.DrawBox && (Color)c.ShaderEffect == Color.DeepSkyBlue);
            });
        }

        [Fact]
        public void WipedTeamEndsTheMatchWithTheWinnerOrADrawThenTheStartScreen()
        {
            fixture.Do(game =>
            {
                // Moves every wizard of the team one pixel below the world, which kills it on a
                // following update.
                void Wipe(Team team)
                {
                    foreach (var wizard in team.Children.ToList())
                        wizard.Location = new Vector2(wizard.Location.X, game.State.WorldBounds.Height + 1);
                }

                game.StartScreen();
                game.Press(Keys.Enter);
                var winner = game.State.RunTeams[0];
                Wipe(game.State.RunTeams[1]);
                game.Step(2);
                Assert.Equal(GameMode.EndGame, game.State.Mode);
                Assert.Contains($"{winner.Name} Win!", game.UIText);
                // The end screen is still up after 87 frames and gone by 97, about 1.5 s to 1.6 s.
                game.Step(85);
                Assert.Equal(GameMode.EndGame, game.State.Mode);
                game.Step(10);
                Assert.Equal(GameMode.RunStartScreen, game.State.Mode);

                // Wiping both teams at once ends a hosted match in a draw.
                game.StartScreen();
                game.Press(Keys.Enter);
                Wipe(game.State.RunTeams[0]);
                Wipe(game.State.RunTeams[1]);
                game.Step(2);
                Assert.Contains("Draw!", game.UIText);

                // On the start screen a wiped team only restarts the AI match.
                game.StartScreen();
                // The old team list is kept to show that the restart builds a new one.
                var teams = game.State.RunTeams;
                Wipe(teams[0]);
                game.Step(2);
                Assert.Equal(GameMode.RunStartScreen, game.State.Mode);
                Assert.NotSame(teams, game.State.RunTeams);
                // The new AI match again has six wizards.
                Assert.Equal(6, game.State.RunCharacters.Count);
            });
        }

        [Fact]
        public void SoundsPlayDuringAMatchOnly()
        {
            fixture.Do(game =>
            {
                // A fall and a kill: OhNo and Boom.
                void FallAndKill()
                {
                    // One enemy drops below the world, and a lightning bolt is placed just inside
                    // another. Assert.Single then checks that both have left the team of three.
                    var caster = game.State.RunTeams[0].Children[0];
                    var targets = game.State.RunTeams[1].Children;
                    targets[0].Location = new Vector2(targets[0].Location.X, game.State.WorldBounds.Height + 1);
                    game.State.AddEntity(new LightningBolt(caster) { Location = targets[1].Location + new Vector2(10, 10) });
                    game.Step(3);
                    Assert.Single(targets);
                }

                game.StartScreen();
                // Sounds from earlier tests are allowed to finish, so anything still playing
                // afterwards comes from this test.
                game.WaitForSounds();
                FallAndKill();
                // Steps on until a wizard other than the caster casts, which would have played a
                // cast sound if the AI match made any.
                game.StepUntil(() => Spells(game).Any(s => s.CastBy != game.State.RunTeams[0].Children[0]));
                Assert.All(new[] { Sounds.Fireball, Sounds.LightningBolt, Sounds.Boom, Sounds.OhNo }, s => Assert.Equal(SoundState.Stopped, s.State));

                game.StartScreen();
                game.Press(Keys.Enter);
                FallAndKill();
                // In a hosted match the fall and the kill both play their sounds right away.
                Assert.Equal(SoundState.Playing, Sounds.OhNo.State);
                Assert.Equal(SoundState.Playing, Sounds.Boom.State);

                // Waits for the player's turn with no spell in flight, and for the sounds to end,
                // before casting.
                game.StepUntil(() => !Spells(game).Any() && game.PlayersTurn);
                game.WaitForSounds();
                // B casts a lightning bolt.
                game.Press(Keys.B);
                Assert.IsType<LightningBolt>(Spells(game).Single());
                Assert.Equal(SoundState.Playing, Sounds.LightningBolt.State);
                // Once the short sound is over, a player may cast again.
                System.Threading.Thread.Sleep(600);
                // Real time is waited here, not frames, because sound playback runs on the wall
                // clock.
                Assert.Equal(SoundState.Stopped, Sounds.LightningBolt.State);
            });
        }

        /// <summary>
        /// Compares floats within a tolerance, used to check spawn positions.
        /// </summary>
        class ToleranceComparer : IEqualityComparer<float>
        {
            readonly float tolerance;
            public ToleranceComparer(float tolerance) { this.tolerance = tolerance; }
            public bool Equals(float a, float b) => System.Math.Abs(a - b) <= tolerance;
            /// <summary>
            /// Values within tolerance of each other must hash alike, so every value hashes to
            /// zero.
            /// </summary>
            public int GetHashCode(float value) => 0;
        }
    }
}
