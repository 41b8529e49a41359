/*
 * Each tick, moves and ages every particle of every emitter and drops those whose TTL has run out.
 * It then lets the emitter's mode spawn or recolour particles and rebuilds the emitter's display
 * list from what remains. Trail emitters spawn particles at a steady rate from their own location
 * and queue their own removal once detached. Starfield emitters keep a loose population of
 * twinkling stars across the whole world.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.Render;

namespace thaums.Particles
{
    class ParticleSystem : System<IEmitter>
    {
        public ParticleSystem(GameState game) : base (game)
        {
        }

        /// <summary>
        /// Motion and spin use RealtimeElapsed, while TTL counts down by TimestepElapsed.
        /// </summary>
        public override void Update(Elapse delta)
        {
            foreach (var emitter in Entities)
            {
                for (var i = 0; i < emitter.Particles.Count; i++)
                {
                    emitter.Particles[i].Location += emitter.Particles[i].Velocity*(float)delta.RealtimeElapsed;
                    emitter.Particles[i].Orientation += emitter.Particles[i].Rotation*(float)delta.RealtimeElapsed;
                    emitter.Particles[i].TTL -= delta.TimestepElapsed;
                    if (emitter.Particles[i].TTL <= 0)
                        emitter.Particles.RemoveAt(i--);
                }

                switch (emitter.Mode)
                {
                    case EmitterMode.Trail:
                        UpdateTrail(emitter, delta);
                        break;
                    case EmitterMode.Starfield:
                        UpdateStarfield(emitter, delta);
                        break;
                    default:
                        break;
                }

                // Offsets are relative to the emitter because RenderSystem adds the owning
                // entity's location back.
                var displayList = new DisplayCommand[emitter.Particles.Count];
                for (var i = 0; i < emitter.Particles.Count; i++)
                {
                    displayList[i] = DisplayCommand.Sprite(
                        emitter.Particles[i].Texture,
                        offset: emitter.Particles[i].Location - emitter.Location,
                        scale: emitter.Particles[i].Scale,
                        effect: ShaderEffect.OpaqueTint(emitter.Particles[i].Color));
                }

                emitter.DisplayList = displayList;
            }
        }

        void UpdateTrail(IEmitter emitter, Elapse delta)
        {
            // A trail with nothing attached queues its own removal, which takes effect at the next
            // reconciliation.
            if (emitter.AttachedTo == null)
            {
                emitter.DisplayList = new DisplayCommand[0];
                State.RemoveEntity(emitter);
                return;
            }

            // NextParticle accumulates time so spawning keeps a steady rate across uneven frames.
            // For example, with rate 0.1, NextParticle 0.05 and a 0.25 s frame, it drops to -0.2
            // and the loop adds about three particles. ParticleRate must be positive, or the loop
            // never ends.
            emitter.NextParticle -= delta.RealtimeElapsed;

            while (emitter.NextParticle <= 0)
            {
                emitter.NextParticle += emitter.ParticleRate;

                var particle = new Particle()
                {
                    Location = emitter.Location,
                    Texture = emitter.Textures[RNG.NextInt(emitter.Textures.Length)],
                    Scale = new Vector2(RNG.NextFloat()),
                    Color = new Color(RNG.NextFloat(), RNG.NextFloat(), RNG.NextFloat()),
                    Velocity = new Vector2(40*(RNG.NextFloat() * 2 - 1), 40*(RNG.NextFloat() * 2 - 1)),
                    Rotation = 6 * (RNG.NextFloat() * 2 - 1),
                    TTL = 1/3.0 + 2 * RNG.NextDouble() / 3,
                };

                emitter.Particles.Add(particle);
            }
        }

        void UpdateStarfield(IEmitter emitter, Elapse delta)
        {
            // Integer division sets the population target; a 1080-high world gives 21. Up to three
            // stars may spawn per tick, so the count can exceed the target by a few.
            if (emitter.Particles.Count < State.WorldBounds.Height / 50)
            {
                var count = RNG.NextInt(4);
                for (var i = 0; i < count; i++)
                {
                    // Stars live 20 to 40 seconds; about one in six drifts, each axis in -11 to
                    // 10.
                    var ttl = RNG.NextFloat()*20 + 20;
                    emitter.Particles.Add(new Particle()
                    {
                        Texture = emitter.Textures[RNG.NextInt(emitter.Textures.Length)],
                        Location = new Vector2(RNG.NextInt(State.WorldBounds.Width), RNG.NextInt(State.WorldBounds.Height)),
                        Scale = new Vector2(RNG.NextFloat() * 2),
                        TTL = ttl,
                        Velocity = RNG.NextInt(6) == 0 ? new Vector2(10 - RNG.NextInt(22), 10 - RNG.NextInt(22)) : Vector2.Zero,
                    });
                }
            }

            for (var i = 0; i < emitter.Particles.Count; i++)
            {
                var particle = emitter.Particles[i];

                // Roughly a one-in-two-million chance per star per tick to flare: its TTL drops
                // below 5 s and its scale grows up to threefold.
                if (RNG.NextInt(2000000) == 0)
                {
                    particle.IsNova = true;
                    particle.TTL = RNG.NextDouble()*5;
                    particle.Scale *= 1 + RNG.NextFloat()*2;
                }

                // Novas flicker between random bright colours; other stars dim as TTL falls, so at
                // TTL 20 red is 0.4 + 0.3 = 0.7.
                if (particle.IsNova)
                    particle.Color = new Color(0.5f + RNG.NextFloat() / 2, 0.5f + RNG.NextFloat() / 2, 0.5f + RNG.NextFloat() / 2);
                else
                    particle.Color = new Color((float)particle.TTL / 50 + 0.3f, (float)particle.TTL / 50 + 0.25f, (float)particle.TTL / 50 + 0.3f);
            }
        }
    }
}
