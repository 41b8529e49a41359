/*
 * Plain mutable record for one particle, moved and aged in place by ParticleSystem.
 */
using Microsoft.Xna.Framework;

namespace thaums.Particles
{
    class Particle
    {
        public int Texture;
        public Vector2 Scale;

        public Color Color;

        public Vector2 Location;
        public Vector2 Velocity;
        public float Orientation;
        public float Rotation;

        public double TTL;

        public bool IsNova;
    }
}
