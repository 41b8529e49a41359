using Microsoft.Xna.Framework;
using System.Collections.Generic;
using thaums.Particles;
using thaums.Render;

namespace thaums.Entities
{
    class ParticleEmitter : Mob, IEmitter
    {
        /// <summary>
        /// particleRate is seconds between emissions; the default 1/10 gives about 10 per second.
        /// </summary>
        public ParticleEmitter(EmitterMode mode, int[] textures, double particleRate = 1 / 10d)
        {
            Mode = mode;
            Particles = new List<Particle>();
            ParticleRate = particleRate;
            Textures = textures;
            // Starts empty so rendering works before the first particle update fills it.
            DisplayList = new DisplayCommand[0];
        }

        /// <summary>
        /// The emission mode of the particles.
        /// </summary>
        public EmitterMode Mode { get; }

        /// <summary>
        /// Gets a list of the emitted particles.
        /// </summary>
        public IList<Particle> Particles { get; }

        /// <summary>
        /// Gets a list of the potential textures this emitter should emit.
        /// </summary>
        public int[] Textures { get; }

        /// <summary>
        /// Gets the time between particle emissions, on average.
        /// </summary>
        public double ParticleRate { get; }

        /// <summary>
        /// Gets or sets the time remaining until the next particle
        /// will be emitted.
        /// </summary>
        public double NextParticle { get; set; }

        public IReadOnlyList<DisplayCommand> DisplayList { get; set; }
        public IEnumerable<DisplayCommand> GetDisplayList()
        {
            return DisplayList;
        }
    }
}
