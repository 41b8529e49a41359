using Microsoft.Xna.Framework;
using System;

namespace thaums
{
    /// <summary>
    /// A helper data structure used to encapsulate a time step.
    /// </summary>
    struct Elapse
    {
        /// <summary>
        /// The current timestep value.
        /// </summary>
        public double TimestepElapsed;
        
        /// <summary>
        /// The time elapsed since the last frame as a value of raw seconds.
        /// </summary>
        public double RealtimeElapsed;

        /// <summary>
        /// The total amount of time that has passed since the game started.
        /// </summary>
        public TimeSpan RealtimeTotal;

        public Elapse(GameTime time, double pauseFactor, bool slow)
        {
            // Game time scales with PauseFactor, so zero freezes simulation while realtime keeps
            // running.
            this.TimestepElapsed = time.ElapsedGameTime.TotalSeconds * pauseFactor;
            this.RealtimeElapsed = time.ElapsedGameTime.TotalSeconds;
            this.RealtimeTotal = time.TotalGameTime;

            if (slow)
            {
                // Slow mode divides both clocks by ten, so realtime timers slow down as well.
                this.TimestepElapsed /= 10;
                this.RealtimeElapsed /= 10;
            }
        }
    }
}
