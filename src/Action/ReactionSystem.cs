using System;
using thaums.Content;

namespace thaums.Action
{
    /// <summary>
    /// Called at a specific frequency by the thaumaturges event game loop.
    /// 
    /// Use this class to resolve game details that need to be handled
    /// in a timely manner re-active entities.
    /// </summary>
    class ReactionSystem : System<IReactive>
    {
        public ReactionSystem(GameState game)
            : base(game)
        {
        }

        public override void Update(Elapse delta)
        {
            // Transition in or out.
            if (Entities.Count > 0 && State.PauseFactor > 0)
            {
                // Any reactive entity present fades PauseFactor down at 3 per second, reaching
                // zero from one in about 0.33 s.
                State.PauseFactor = Math.Max(0, State.PauseFactor - delta.RealtimeElapsed * 3);
            }
            else if(Entities.Count == 0 && State.PauseFactor < 1)
            {
                // The fade back up only finishes the turn break once it reaches exactly 1, which
                // Math.Min guarantees.
                State.PauseFactor = Math.Min(1, State.PauseFactor + delta.RealtimeElapsed * 3);
                if (State.PauseFactor == 1)
                {
                    State.BetweenTurns = false;
                }
            }

            foreach (IReactive reactive in Entities)
            {
                foreach (Physics.Collision collision in reactive.Collisions)
                {
                    // The collision target might be the entity that casted the
                    // thing. Otherwise, make characters die if something hits
                    // them (projectiles!).
                    if (collision.Target == reactive.CastBy)
                        continue;

                    if (reactive.KillsTheMan && collision.Target is IActive)
                    {
                        IActive active = (IActive)collision.Target;
                        // The removal check keeps a character hit by two projectiles in one frame
                        // from being counted twice.
                        if (State.RemoveEntity(active))
                        {
                            if (State.Mode == GameMode.RunGame)
                            {
                                Sounds.Boom.Play();
                            }

                            active.Team.Children.Remove(active);
                        }
                    }

                    // The projectile is removed, and explodes, on its first collision that is not
                    // with its caster, whether terrain or character.
                    if (reactive.ExplodesViolently && State.RemoveEntity(reactive))
                    {
                        State.AddEntity(new Entities.Explosion(reactive.CastBy)
                        {
                            TTL = 0.4,
                            Location = reactive.Location - reactive.Size.ToVector2() * 3.5f,
                            Orientation = RNG.NextFloat() * (float)Math.PI * 2,
                            Rotation = (RNG.NextFloat() - 0.5f) * 5f,
                            IsRealtime = true
                        });
                    }
                }
            }
        }
    }
}
