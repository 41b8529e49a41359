/*
 * Runs the main loop and owns the shared entity collections and the ordered list of systems. The
 * constructor sets up a fullscreen device at the display's resolution. Initialize registers the
 * systems and fixes the world-to-window scale. Each Update first advances the GameMode state
 * machine, then runs every system in registration order, then applies queued entity changes.
 * Entities join or leave only through GameState.AddEntity and RemoveEntity. Those calls fill the
 * two pending sets shared with this class, and ReconcileEntities applies them. ResetSim rebuilds
 * the level from CreateSim whenever the mode reaches BeginStartScreen or BeginGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.Action;
using thaums.Content;
using thaums.Particles;
using thaums.Render;
using thaums.GUI;

namespace thaums
{
    /// <summary>
    /// The Begin modes last one Update each: Update resets the sim and moves to the matching Run
    /// mode. EndGame counts WinCountdown down to zero and then returns to BeginStartScreen.
    /// ExitApplication makes Update call Exit.
    /// </summary>
    enum GameMode
    {
        BeginStartScreen,
        RunStartScreen,
        BeginGame,
        RunGame,
        EndGame,
        ExitApplication
    }

    class Game : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager gdm;
        List<IEntity> entities;
        /// <summary>
        /// The same set instances are handed to GameState, so its queued additions and removals
        /// land here and are applied by ReconcileEntities.
        /// </summary>
        HashSet<IEntity> pendingAdditions;
        HashSet<IEntity> pendingRemovals;
        List<ISystem> systems;
        /// <summary>
        /// Shared with DestructionSystem and RenderSystem; a Terrain display command's
        /// CommandParam1 is an index into this list, and ResetSim disposes and empties it.
        /// </summary>
        List<RenderTarget2D> maskBuffers;

        GameState state; // Mutable, and shared.
        Input input;

        public Game() : base()
        {
            var currentDisplay = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;

            gdm = new GraphicsDeviceManager(this);
            gdm.PreferredBackBufferWidth = currentDisplay.Width;
            gdm.PreferredBackBufferHeight = currentDisplay.Height;
            gdm.SynchronizeWithVerticalRetrace = true;
            gdm.IsFullScreen = true;
            gdm.HardwareModeSwitch = false; // In fullscreen, use the display's current mode.

            // Replaces the default content manager before LoadContent runs, reusing its service
            // provider.
            Content = new PackedContentManager(Content.ServiceProvider, "gl", "common") { RootDirectory = "Content" };
            // With a variable timestep, Update and Draw run once per frame with whatever time has
            // passed, so systems must scale by the Elapse they receive.
            IsFixedTimeStep = false;

            IsMouseVisible = true;

            entities = new List<IEntity>();
            pendingAdditions = new HashSet<IEntity>();
            pendingRemovals = new HashSet<IEntity>();
            systems = new List<ISystem>();
            maskBuffers = new List<RenderTarget2D>();

            // The state receives the same two sets so AddEntity and RemoveEntity feed
            // ReconcileEntities directly.
            state = new GameState(pendingAdditions, pendingRemovals);
            input = new Input();
        }

        protected override void Initialize()
        {
            // In MonoGame base.Initialize calls LoadContent, so Textures is loaded before
            // Textures.Data is read below.
            base.Initialize();

            // Filled by UISystem and drawn by RenderSystem in screen space after the world.
            var uiList = new List<DisplayCommand>();

            // Registration order is also the order of every system's Update and Draw each tick.
            systems.Add(new Action.ActionSystem(state, input));
            systems.Add(new Physics.MotionSystem(state)); // Before collision!
            systems.Add(new Physics.CollisionSystem(state));
            systems.Add(new Physics.PhysicsSystem(state));
            systems.Add(new Action.ReactionSystem(state));
            systems.Add(new Particles.ParticleSystem(state));
            systems.Add(new LifetimeSystem(state));
            systems.Add(new GUI.UISystem(state, input, uiList));
            systems.Add(new Render.DestructionSystem(state, GraphicsDevice, maskBuffers));
            systems.Add(new Render.RenderSystem(state, GraphicsDevice, maskBuffers, uiList));
            // Destruction before Render, since Render does work on the last display list we populated.

            state.ClientBounds = Window.ClientBounds;
            state.WorldBounds = Textures.Data[Textures.Background].Bounds;
            // Stretches world coordinates to fill the window on each axis separately. For example,
            // a 1600x900 background in a 1920x1080 window scales both axes by 1.2; mismatched
            // aspect ratios give unequal scales.
            state.WorldTransform = Matrix.CreateScale((float)state.ClientBounds.Width / state.WorldBounds.Width, (float)state.ClientBounds.Height / state.WorldBounds.Height, 1);

            // The first Update sees this mode and builds the start-screen sim.
            state.Mode = GameMode.BeginStartScreen;
        }

        protected override void LoadContent()
        {
            Sounds.Load(Content);
            Fonts.Load(Content);
            Shaders.Load(Content);
            Textures.Load(Content, GraphicsDevice);
        }

        protected override void UnloadContent()
        {
            Content.Unload();
        }

        protected override void Update(GameTime gameTime)
        {
            // The countdown uses unscaled game time, so PauseFactor and slow-time do not affect
            // it.
            if (state.Mode == GameMode.EndGame)
            {
                state.WinCountdown -= gameTime.ElapsedGameTime.TotalSeconds;
                if (state.WinCountdown <= 0)
                    state.Mode = GameMode.BeginStartScreen;
            }

            if (state.Mode == GameMode.ExitApplication)
                Exit();

            // With no player indices, neither team is player-controlled on the start screen.
            if (state.Mode == GameMode.BeginStartScreen)
            {
                ResetSim(null, null);
                state.Mode = GameMode.RunStartScreen;
            }
            if (state.Mode == GameMode.BeginGame)
            {
                // Player one controls the first team; the second team gets no player index.
                ResetSim(PlayerIndex.One, null);
                state.Mode = GameMode.RunGame;
            }

            // Input is sampled once per tick, before any system reads it.
            input.Update();

            // Systems read scaled time from this: PauseFactor and the slow-time flag are folded in
            // here.
            var delta = new Elapse(gameTime, state.PauseFactor, state.DebugSlowTime);

            foreach (var system in systems)
                system.Update(delta);

            // Changes queued by any system this tick take effect only here, so every system works
            // on the same entity set for the whole tick.
            ReconcileEntities();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            foreach (var system in systems)
                system.Draw(gameTime);

            // The flag is consumed on use, so one request flips vsync exactly once.
            if (state.DebugToggleVsync)
            {
                state.DebugToggleVsync = false;
                gdm.SynchronizeWithVerticalRetrace = !gdm.SynchronizeWithVerticalRetrace;
                gdm.ApplyChanges();
            }
        }

        void ResetSim(PlayerIndex? p1, PlayerIndex? p2)
        {
            state.PauseFactor = 1;
            state.BetweenTurns = false;

            // Delete all the entities (not used for 0th tick, as no entities have yet been loaded).
            pendingRemovals.Clear();
            // Stale queued changes are discarded, then every live entity is queued for removal so
            // each system is notified and each entity is tombstoned.
            pendingAdditions.Clear();
            foreach (var entity in entities)
                state.RemoveEntity(entity);
            ReconcileEntities();
            entities.Clear();

            // Start the sim.
            foreach (var entity in CreateSim(state, p1, p2))
                state.AddEntity(entity);
            // Reconcile the creation.
            ReconcileEntities();

            // The decrement after RemoveAt keeps the index at 0, so each buffer is disposed in
            // turn and the list ends empty.
            for (var i = 0; i < maskBuffers.Count; i++)
            {
                maskBuffers[i].Dispose();
                maskBuffers.RemoveAt(i--);
            }
        }

        /// <summary>
        /// Lazy iterator describing the level layout. RunTeams is assigned only after the last
        /// yield, so the caller must enumerate it fully, as ResetSim's foreach does.
        /// </summary>
        static IEnumerable<IEntity> CreateSim(GameState state, PlayerIndex? p1, PlayerIndex? p2)
        {
            /* BACKGROUND */
            yield return new thaums.Entities.ParticleEmitter(EmitterMode.Starfield, new[] { Textures.ParticleStar }, 0.1);
            yield return new thaums.Entities.LevelBackground();

            /* PLATFORMS */
            yield return new thaums.Entities.Platform(Textures.ForegroundBottom, state.WorldBounds) { Location = new Vector2(69, 652) };
            // Moving platforms travel between the two Track points at TrackSpeed; this one swings
            // 50 units either side of x 281.
            yield return new thaums.Entities.Platform(Textures.ForegroundPlatform1, state.WorldBounds) { Location = new Vector2(281, 535), TrackSpeed = 40, Track = new List<Vector2> { new Vector2(231, 535), new Vector2(331, 535) } };
            yield return new thaums.Entities.Platform(Textures.ForegroundPlatform6, state.WorldBounds) { Location = new Vector2(832, 535), TrackSpeed = 40, Track = new List<Vector2> { new Vector2(782, 535), new Vector2(882, 535) } };
            yield return new thaums.Entities.Platform(Textures.ForegroundPlatform3, state.WorldBounds) { Location = new Vector2(1366, 531), TrackSpeed = 40, Track = new List<Vector2> { new Vector2(1316, 531), new Vector2(1416, 531) } };
            // Same track scheme vertically: 100 units above and below y 386.
            yield return new thaums.Entities.Platform(Textures.ForegroundPlatform2, state.WorldBounds) { Location = new Vector2(556, 386), TrackSpeed = 40, Track = new List<Vector2> { new Vector2(556, 286), new Vector2(556, 486) } };
            yield return new thaums.Entities.Platform(Textures.ForegroundPlatform4, state.WorldBounds) { Location = new Vector2(1107, 385), TrackSpeed = 40, Track = new List<Vector2> { new Vector2(1107, 286), new Vector2(1107, 486) } };
            yield return new thaums.Entities.Platform(Textures.ForegroundPlatform5, state.WorldBounds) { Location = new Vector2(829, 232), TrackSpeed = 40, Track = new List<Vector2> { new Vector2(879, 232), new Vector2(779, 232) } };

            /* WIZARDS */
            var cabals = RNG.Shuffle(Team.Templates);

            // Two templates are drawn from a shuffled copy of Team.Templates, so the teams differ
            // whenever the templates do; the first team takes p1.
            var cabal1 = new Team(cabals[0], Textures.Wiz1, p1);
            cabal1.Children[0].Location = new Vector2(380, 448);
            cabal1.Children[1].Location = new Vector2(650, 298);
            cabal1.Children[2].Location = new Vector2(930, 448);
            foreach (var wizard in cabal1.Children)
                (wizard as thaums.Entities.Wizard).Flipped = true;

            var cabal2 = new Team(cabals[1], Textures.Wiz2, p2);
            cabal2.Children[0].Location = new Vector2(1450, 448);
            cabal2.Children[1].Location = new Vector2(920, 148);
            cabal2.Children[2].Location = new Vector2(1200, 298);

            // The yields alternate between the two teams.
            yield return cabal1.Children[0];
            yield return cabal2.Children[0];
            yield return cabal1.Children[1];
            yield return cabal2.Children[1];
            yield return cabal1.Children[2];
            yield return cabal2.Children[2];

            state.RunTeams = new[] { cabal1, cabal2 };
        }

        /// <summary>
        /// Removals are applied before additions; each change marks or counts the entity, updates
        /// the list, and notifies every system.
        /// </summary>
        void ReconcileEntities()
        {
            foreach (var entity in pendingRemovals)
            {
                entity.IsTombstone = true;
                entities.Remove(entity);
                foreach (var system in systems)
                    system.NotifyRemoved(entity);
                state.Stats.EntityCount--;
            }
            pendingRemovals.Clear();

            foreach (var entity in pendingAdditions)
            {
                entities.Add(entity);
                foreach (var system in systems)
                    system.NotifyAdded(entity);
                state.Stats.EntityCount++;
            }
            pendingAdditions.Clear();
        }
    }
}
