using thaums.Physics;
using thaums.Render;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace thaums.Particles
{
    /// <summary>
    /// Base emitter interface.
    /// </summary>
    interface IEmitter : IMobile, IRenderable
    {
        /// <summary>
        /// Required fields for updating.
        /// </summary>
        EmitterMode Mode { get; }
        /// <summary>
        /// Texture indices into a shared texture set, not textures themselves.
        /// </summary>
        int[] Textures { get; }
        double ParticleRate { get; }
        /// <summary>
        /// Time remaining until the next particle, counted down by ParticleRate.
        /// </summary>
        double NextParticle { get; set; }

        /// <summary>
        /// Display list
        /// </summary>
        IReadOnlyList<DisplayCommand> DisplayList { get; set; }

        /// <summary>
        /// Store list of particles don't create them every frame.
        /// </summary>
        IList<Particle> Particles { get; }

    }
}
