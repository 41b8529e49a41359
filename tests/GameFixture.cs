using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using thaums.Action;
using thaums.GUI;
using thaums.Render;
using Xunit;

namespace thaums.Tests
{
    /// <summary>
    /// The real Game, made once and run on one thread of its own (its GL context belongs to that
    /// thread). Tests hand their bodies to Do and step the game with their own frame times.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<System.Action> work = new BlockingCollection<System.Action>();
        TestGame game;

        public GameFixture()
        {
            new Thread(() => { foreach (var job in work.GetConsumingEnumerable()) job(); }) { IsBackground = true }.Start();
            Do(g => { });
        }

        internal void Do(Action<TestGame> body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        if (game == null)
                        {
                            game = new TestGame();
                            game.RunOneFrame();
                        }
                        body(game);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        TestGame.ReleaseAll();
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        public void Dispose()
        {
            work.CompleteAdding();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// Steps the real Game with chosen frame times, and holds keys down on MonoGame's own keyboard
    /// state (the list its SDL platform fills from key events).
    /// </summary>
    class TestGame : Game
    {
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        TimeSpan total;

        public GameState State => Field<GameState>("state");
        public List<IEntity> AllEntities => Field<List<IEntity>>("entities");

        public T Field<T>(string name) => Get<T>(this, name, typeof(Game));

        public static T Get<T>(object owner, string name, Type type = null) => (T)(type ?? owner.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public T SystemOf<T>() => Field<List<ISystem>>("systems").OfType<T>().Single();

        /// <summary>The UI display list that UISystem built this frame.</summary>
        public List<DisplayCommand> UI => Get<List<DisplayCommand>>(SystemOf<UISystem>(), "displayList");

        public IEnumerable<string> UIText => UI.Where(c => c.Type == CommandType.DrawText).Select(c => c.CommandParam2);

        public IActive Active => State.RunCharacters.Single(c => c.IsActive);

        /// <summary>A wizard of team one has the turn, and the pause between turns is over.</summary>
        public bool PlayersTurn => Active.Team.Controller.HasValue && !State.BetweenTurns;

        public void StepUntil(Func<bool> done, int frames = 2000)
        {
            for (var i = 0; i < frames && !done(); i++)
                Step();
            Assert.True(done());
        }

        public void Step(int frames = 1, double seconds = 1 / 60d)
        {
            for (var i = 0; i < frames; i++)
            {
                total += TimeSpan.FromSeconds(seconds);
                var time = new GameTime(total, TimeSpan.FromSeconds(seconds));
                Update(time);
                Draw(time);
            }
        }

        public void Hold(Keys key) => keys.Add(key);
        public void Release(Keys key) => keys.Remove(key);
        public static void ReleaseAll() => keys.Clear();

        public void Press(Keys key)
        {
            Hold(key);
            Step();
            Release(key);
            Step();
        }

        /// <summary>The start screen, with the highlight on the given item of its menu.</summary>
        public void StartScreen(int item = 0)
        {
            Mouse.SetPosition(0, 0);
            Begin(GameMode.BeginStartScreen);
            Step();
            for (var i = 0; i < 2; i++)
                Press(Keys.Up);
            for (var i = 0; i < item; i++)
                Press(Keys.Down);
        }

        /// <summary>Host Game from the start menu, then on to the first turn of team one.</summary>
        public void HostGame()
        {
            // The AI's spells may end the match first; then the game goes back to the start screen.
            for (var tries = 0; ; tries++)
            {
                StartScreen();
                Press(Keys.Enter);
                Assert.Equal(GameMode.RunGame, State.Mode);
                for (var i = 0; i < 2000 && State.Mode == GameMode.RunGame && !PlayersTurn; i++)
                    Step();
                if (State.Mode == GameMode.RunGame)
                    break;
                Assert.True(tries < 3);
            }
            Assert.True(PlayersTurn);
            WaitForSounds();
        }

        /// <summary>Steps run faster than real time: lets the sounds end, as they would have.</summary>
        public void WaitForSounds()
        {
            var sounds = new[] { thaums.Content.Sounds.Fireball, thaums.Content.Sounds.LightningBolt, thaums.Content.Sounds.Boom, thaums.Content.Sounds.OhNo };
            while (sounds.Any(s => s.State != SoundState.Stopped))
                Thread.Sleep(50);
        }

        /// <summary>Starts a mode the way the program does: set it, then let Update begin it.</summary>
        public void Begin(GameMode mode)
        {
            State.MenuStack.Clear();
            State.Mode = mode;
            Step();
        }
    }
}
