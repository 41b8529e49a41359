using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
using thaums.Entities;
using thaums.Content;
using thaums.Particles;
using Microsoft.Xna.Framework.Audio;

namespace thaums.Action
{
    /// <summary>
    /// Controls the flow of the turns and how the characters use their actions.
    /// </summary>
    class ActionSystem : System<IActive>
    {
        /// <summary>
        /// Units per second; multiplied by a stick or key value in the range -1 to 1, so a full
        /// tilt moves 400 units per second.
        /// </summary>
        const float MOVE_SPEED = 400;

        readonly Input input;

        /// <summary>
        /// AI picks a new random direction every 25 ms of real time.
        /// </summary>
        TimeSpan aiMove = TimeSpan.FromMilliseconds(25);
        /// <summary>
        /// The first AI cast waits 2 s; later delays are drawn between 0.5 and 3 s.
        /// </summary>
        TimeSpan aiCast = TimeSpan.FromSeconds(2);
        int currentTurn;
        bool endedTurn;
        IActive lastEntity;

        public ActionSystem(GameState state, Input input)
            : base(state)
        {
            this.input = input;
            // The game state shares this system's live entity list, so both see the same
            // characters.
            state.RunCharacters = Entities;
        }

        public override void Update(Elapse delta)
        {
            // Remove any character who has gone below the world bounds,
            // assume they died.
            foreach (IActive active in Entities)
            {
                // RemoveEntity returning false means the entity was already removed, so the sound
                // and the team removal happen once per character.
                if (active.Location.Y > State.WorldBounds.Height
                    && State.RemoveEntity(active))
                {
                    if (State.Mode == GameMode.RunGame)
                    {
                        Sounds.OhNo.Play();
                    }

                    active.Team.Children.Remove(active);
                }
            }

            // Check that the game should continue:
            //  - Stop the game if the "player" team has won,
            //  - Stop the game as "loss" if all teams have lost.
            foreach (Team team in State.RunTeams)
            {
                // Any team reaching zero members ends the match or restarts the start screen; on
                // the start screen a wiped team only loops the demo.
                if (team.Children.Count == 0)
                {
                    if (State.Mode == GameMode.RunStartScreen)
                        State.Mode = GameMode.BeginStartScreen;
                    else if (State.Mode == GameMode.RunGame)
                    {
                        State.Mode = GameMode.EndGame;
                        State.WinCountdown = 1.5;
                    }
                }
            }

            // End current turn if someone used a spell/action in their turn
            if (endedTurn && !State.BetweenTurns)
                BeginTurn();

            // Check if we went through everyone's turn, reset to the first.
            if (currentTurn >= Entities.Count)
                currentTurn = 0;

            // If we have a valid turn right now, then control the entity.
            if (Entities.Count > 0 && !State.BetweenTurns)
            {
                // currentTurn was wrapped to the list size just above, so this index is in range
                // while the list is non-empty.
                IActive active = Entities[currentTurn];
                // A removal before the current index moves the turn on; only the one who has it is
                // active.
                foreach (IActive other in Entities)
                    other.IsActive = other == active;

                // Human turns pause while a menu is open; AI turns only run when the team has no
                // controller.
                if (active.Team.Controller.HasValue && State.MenuStack.Count == 0)
                {
                    ControlPlayer(delta, active);
                }
                else if (!active.Team.Controller.HasValue)
                {
                    ControlAI(delta, active);
                }
            }
        }

        private void BeginTurn()
        {
            // lastEntity is set by EndTurn, and BeginTurn only runs when endedTurn is set, so it
            // is not null here.
            lastEntity.IsActive = false;
            lastEntity = null;
            // The index may pass the end of the list; Update wraps it back to zero before use.
            currentTurn++;
            endedTurn = false;
        }

        private void EndTurn()
        {
            // BetweenTurns is cleared by ReactionSystem once every projectile is gone and the
            // pause fade has finished.
            State.BetweenTurns = true;
            lastEntity = Entities[currentTurn];
            endedTurn = true;
        }

        private void ControlPlayer(Elapse delta, IActive active)
        {
            GamePadState gamePad = GamePad.GetState(active.Team.Controller.Value);
            // Stick Y points up while screen Y points down, so it is negated.
            Vector2 velocity = new Vector2(gamePad.ThumbSticks.Left.X, -gamePad.ThumbSticks.Left.Y);

            // Apply ugly keyboard inputs as well.
            velocity.X += (Keyboard.GetState().IsKeyDown(Keys.Right) ? +1 : 0) +
                          (Keyboard.GetState().IsKeyDown(Keys.Left) ? -1 : 0);
            // Pad and keyboard add up, so both at once can give a component of 2 before scaling.
            velocity.Y += (Keyboard.GetState().IsKeyDown(Keys.Down) ? +1 : 0) +
                          (Keyboard.GetState().IsKeyDown(Keys.Up) ? -1 : 0);

            // Multiply by coefficient.
            velocity *= MOVE_SPEED;

            // Update entity's velocity, if it is not zero.
            if (velocity != Vector2.Zero)
                active.Velocity = velocity;

            // Intercept inputs to do something.
            if (Sounds.Fireball.State == SoundState.Stopped)
            {
                if (input.PadPressed(active.Team.Controller.Value, Buttons.A)
                    || input.KeyPressed(Keys.A))
                {
                    CastFireball(active);
                    EndTurn();
                }
            }
            if (!endedTurn && Sounds.LightningBolt.State == SoundState.Stopped)
            {
                if (input.PadPressed(active.Team.Controller.Value, Buttons.B)
                    || input.KeyPressed(Keys.B))
                {
                    CastLightningBolt(active);
                    EndTurn();
                }
            }
        }

        private void ControlAI(Elapse delta, IActive active)
        {
            // Manage internal timer system.
            aiMove -= TimeSpan.FromSeconds(delta.RealtimeElapsed);
            if (aiMove <= TimeSpan.Zero)
            {
                aiMove = TimeSpan.FromMilliseconds(25);

                // Update velocity to random direction.
                active.Velocity = new Vector2(RNG.NextInt(3) - 1, RNG.NextInt(3) - 1) * MOVE_SPEED;
            }

            aiCast -= TimeSpan.FromSeconds(delta.RealtimeElapsed);
            if (aiCast <= TimeSpan.Zero)
            {
                aiCast = TimeSpan.FromSeconds(RNG.NextDouble() * 2.5 + 0.5);

                int action = RNG.NextInt(2);
                if (action == 0)
                    CastFireball(active);
                else if (action == 1)
                    CastLightningBolt(active);
                else
                    throw new Exception();

                // End turn after AI has performed an action.
                EndTurn();
            }
        }

        private void CastFireball(IActive active)
        {
            if (State.Mode == GameMode.RunGame)
            {
                Sounds.Fireball.Play();
            }

            Fireball fireball = new Fireball(active);
            // The projectile inherits the caster's current movement, scaled, so a caster standing
            // still fires a motionless projectile.
            fireball.Velocity = active.Velocity * 1.5f;
            State.AddEntity(fireball);

            State.AddEntity(new ParticleEmitter(EmitterMode.Trail,
                new[] { Textures.ParticleCircle, Textures.ParticleStar }, 2 / 100d)
                {
                    // The emitter follows the projectile and starts at its centre.
                    AttachedTo = fireball,
                    Location = fireball.Location + (fireball.Size.ToVector2() / 2),
                    IsRealtime = true
                });
        }
        
        private void CastLightningBolt(IActive active)
        {
            if(State.Mode == GameMode.RunGame)
            {
                Sounds.LightningBolt.Play();
            }

            Entities.LightningBolt bolt = new Entities.LightningBolt(active);
            bolt.Velocity = active.Velocity * 2;
            bolt.Rotation = 2f;
            State.AddEntity(bolt);

            State.AddEntity(new ParticleEmitter(EmitterMode.Trail,
                new[] { Textures.ParticleDiamond, Textures.ParticleStar }, 1.5 / 100d)
                {
                    AttachedTo = bolt,
                    Location = bolt.Location + (bolt.Size.ToVector2() / 2),
                    IsRealtime = true
                });
        }
    }
}
