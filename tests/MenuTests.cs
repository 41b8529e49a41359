/*
 * Checks the start screen and its menus by driving the shared game with keys and the mouse. It
 * covers the fullscreen title menu over a dimmed live AI match, moving and choosing the highlight,
 * and typing into the join menu's address box with key repeat. It also covers the in-game menu,
 * which holds play until it is closed. One test does not use the fixture: it starts the built
 * program as a separate process and uses xdotool to pick Exit Game, expecting a clean exit.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.Entities;
using thaums.GUI;
using thaums.Render;
using Xunit;

namespace thaums.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture fixture;

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>The menu item drawn in the highlight colour.</summary>
        static string Highlighted(TestGame game) =>
            game.UI.Single(c => c.Type == CommandType.DrawText && c.CommandParam1 == Content.Fonts.Choco72
                && ((Color)c.ShaderEffect) == Color.DeepSkyBlue).CommandParam2;

        [Fact]
        public void StartScreenShowsTitleAndMenuOverALiveAIMatch()
        {
            fixture.Do(game =>
            {
                game.StartScreen();

                var display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                Assert.True(game.Field<GraphicsDeviceManager>("gdm").IsFullScreen);
                // Client bounds equal the current display mode, because the game runs fullscreen.
                Assert.Equal(new Rectangle(0, 0, display.Width, display.Height), game.State.ClientBounds);
                Assert.Equal(GameMode.RunStartScreen, game.State.Mode);
                // These four are the only texts drawn, so the start screen shows no roster.
                Assert.Equal(new[] { "\nTHAUMATURGES", "Host Game", "Join Game", "Exit Game" }, game.UIText);
                // The match behind is dimmed by a half-black box over the whole screen.
                Assert.Equal(game.State.ClientBounds.Size.ToVector2(), game.UI[0].Scale);

                var all = game.AllEntities;
                Assert.Single(all.OfType<ParticleEmitter>(), e => e.Mode == Particles.EmitterMode.Starfield);
                Assert.Single(all.OfType<LevelBackground>());
                // Seven platforms: six move along tracks and one has none.
                Assert.Equal(7, all.OfType<Platform>().Count());
                Assert.Equal(6, all.OfType<Platform>().Count(p => p.Track != null));
                // Both teams lack a controller, so the AI plays both sides behind the menu.
                Assert.All(game.State.RunTeams, t => Assert.Null(t.Controller));
                Assert.All(game.State.RunTeams, t => Assert.Equal(3, t.Children.Count));

                var moving = all.OfType<Platform>().First(p => p.Track != null);
                var before = moving.Location;
                game.Step(10);
                Assert.NotEqual(before, moving.Location);
                // The starfield is the only particle emitter, and it has produced display
                // commands.
                Assert.NotEmpty(all.OfType<ParticleEmitter>().Single().DisplayList);
                // Every wizard draws its name label.
                Assert.All(game.State.RunCharacters, w => Assert.Contains(((IRenderable)w).GetDisplayList(), c => c.CommandParam2 == w.Title));
            });
        }

        [Fact]
        public void MenusMoveTheHighlightByKeysAndHoverAndChooseWithEnter()
        {
            fixture.Do(game =>
            {
                game.StartScreen();
                // StartScreen leaves the highlight on the first item. Down moves it one place down
                // per press.
                Assert.Equal("Host Game", Highlighted(game));
                game.Press(Keys.Down);
                Assert.Equal("Join Game", Highlighted(game));
                game.Press(Keys.Down);
                // Two more Downs from Join Game stop at Exit Game, the last item.
                game.Press(Keys.Down);
                Assert.Equal("Exit Game", Highlighted(game));
                game.Press(Keys.Up);
                Assert.Equal("Join Game", Highlighted(game));

                // Enter on Join Game pushes the join menu; Escape pops back to the start menu.
                game.Press(Keys.Enter);
                Assert.Equal(Menus.JoinMenu, game.State.MenuStack.Peek());
                game.Press(Keys.Escape);
                game.Step();
                Assert.Equal(Menus.StartMenu, game.State.MenuStack.Peek());

                // Hovering a menu item highlights it. Xvfb has no window manager to honour the
                // fullscreen request, so the pointer lands off by the window's offset.
                Mouse.SetPosition(0, 0);
                // After moving to (0,0), the reported pointer position is the window's offset. It
                // is subtracted from the item's drawn position.
                var offset = Mouse.GetState().Position.ToVector2();
                var exit = game.UI.Single(c => c.CommandParam2 == "Exit Game").Offset - offset;
                // 20 px in from the item's top-left corner, so the pointer lands on its text.
                Mouse.SetPosition((int)exit.X + 20, (int)exit.Y + 20);
                game.Step(2);
                Assert.Equal("Exit Game", Highlighted(game));
                // The pointer goes back to the corner, off the menu, so it cannot steer the
                // highlight in later tests.
                Mouse.SetPosition(0, 0);
            });
        }

        [Fact]
        public void JoinMenuAddressBoxTakesTypedTextWhileJoinIsHighlighted()
        {
            fixture.Do(game =>
            {
                // StartScreen(1) puts the highlight on Join Game, which Enter opens.
                game.StartScreen(1);
                game.Press(Keys.Enter);
                game.Step();
                // The address box starts out holding its default host.
                Assert.Equal("127.0.0.1", game.State.JoinHost);

                // Backspace drops the last character. Digits, the period, a lower-case letter and
                // a keypad digit are then appended in the order pressed.
                game.Press(Keys.Back);
                game.Press(Keys.D5);
                game.Press(Keys.OemPeriod);
                game.Press(Keys.X);
                game.Press(Keys.NumPad7);
                Assert.Equal("127.0.0.5.x7", game.State.JoinHost);
                Assert.Contains("127.0.0.5.x7", game.UIText);

                // A held key types once, then repeats after 25 frames, every 4 frames.
                game.Hold(Keys.D1);
                // 30 held frames give the first character plus repeats after 25 and 29 frames:
                // three characters in all.
                game.Step(30);
                game.Release(Keys.D1);
                game.Step();
                Assert.Equal("127.0.0.5.x7111", game.State.JoinHost);
                // Three Deletes return the text to its value before the held key, as checked
                // below.
                for (var i = 0; i < 3; i++)
                    game.Press(Keys.Delete);

                // Join itself does nothing; on Cancel the box takes no keys, and choosing it goes back.
                game.Press(Keys.Enter);
                Assert.Equal(Menus.JoinMenu, game.State.MenuStack.Peek());
                // Down moves the highlight to Cancel, where the typed 9 is ignored.
                game.Press(Keys.Down);
                game.Press(Keys.D9);
                Assert.Equal("127.0.0.5.x7", game.State.JoinHost);
                game.Press(Keys.Enter);
                game.Step();
                Assert.Equal(Menus.StartMenu, game.State.MenuStack.Peek());
            });
        }

        [Fact]
        public void InGameMenuOpensOnEscapeHoldsPlayAndResumesOrRestarts()
        {
            fixture.Do(game =>
            {
                game.HostGame();

                // Escape during the player's turn opens the in-game menu.
                game.Press(Keys.Escape);
                Assert.Equal(Menus.InGameMenu, game.State.MenuStack.Peek());
                // Texts that contain a newline are skipped, which leaves the three menu items.
                Assert.Equal(new[] { "Resume Game", "Restart Game", "Exit Game" }, game.UIText.Where(t => !t.Contains('\n')).Take(3));
                var active = game.Active;
                // While the menu is open, holding the cast key creates no fireball.
                game.Hold(Keys.A);
                game.Step(2);
                game.Release(Keys.A);
                Assert.Empty(game.AllEntities.OfType<Fireball>());

                // Resume Game empties the menu stack, and the same wizard keeps the turn.
                game.Press(Keys.Enter);
                Assert.Empty(game.State.MenuStack);
                Assert.Same(active, game.Active);

                game.Press(Keys.Escape);
                // Restart Game starts a new match with new wizards, so the old active one is no
                // longer in the turn order.
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                Assert.Equal(GameMode.RunGame, game.State.Mode);
                Assert.DoesNotContain(active, game.State.RunCharacters);
            });
        }

        [Fact]
        public void ExitGameClosesTheProgram()
        {
            // Goes from the test output folder up to the game's own build output. It reuses the
            // name of the test output's parent folder and the net10.0 folder.
            var output = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../src/bin",
                new DirectoryInfo(System.AppContext.BaseDirectory).Parent.Name, "net10.0"));
            using var program = Process.Start(new ProcessStartInfo("dotnet", "thaums.dll") { WorkingDirectory = output });
            try
            {
                // Waits until a window of that process exists and has taken focus.
                Xdotool($"search --sync --pid {program.Id} windowfocus --sync");
                // Until the program has started and taken them: a button event makes SDL read the
                // pointer again, off the menu; then the highlight goes down to Exit Game.
                for (var i = 0; i < 10 && !program.WaitForExit(2000); i++)
                {
                    Xdotool("mousemove 0 0 click 3");
                    // Three Downs move from Host Game to Exit Game, and Return chooses it. Each
                    // key is held and released with 0.15 s pauses.
                    foreach (var key in new[] { "Down", "Down", "Down", "Return" })
                        Xdotool($"keydown {key} sleep 0.15 keyup {key} sleep 0.15");
                }
                Assert.True(program.HasExited);
                // Exit code 0 shows the program closed itself normally and was not killed.
                Assert.Equal(0, program.ExitCode);
            }
            finally
            {
                if (!program.HasExited)
                    program.Kill();
            }
        }

        /// <summary>
        /// Runs xdotool with the given arguments and blocks until it finishes.
        /// </summary>
        static void Xdotool(string args)
        {
            using var xdotool = Process.Start("xdotool", args);
            xdotool.WaitForExit();
        }
    }
}
