/*
 * Two emitter modes, trail and starfield, selected through an emitter's Mode property.
 */
namespace thaums.Particles
{
    enum EmitterMode
    {
        Trail,
        Starfield
    }
}
