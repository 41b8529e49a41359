/*
 * Holds the mutable world and session data that every system reads and writes through one shared
 * instance. It includes window and world bounds, the current mode, menu and debug flags, turn
 * data, and running statistics. AddEntity and RemoveEntity only queue entities into sets owned by
 * Game. The queued entities join or leave the simulation when Game reconciles them after all
 * systems have updated.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Action;
using thaums.GUI;

namespace thaums
{
    class GameState
    {
        public Rectangle ClientBounds;
        public Rectangle WorldBounds; // Should encompass background texture (upper left on 0, 0).
        public Matrix WorldTransform;

        public GameMode Mode;

        public Stack<Menus> MenuStack;

        public bool DebugOverlay;
        public bool DebugSlowTime;
        public bool DebugToggleVsync;

        public IReadOnlyList<Team> RunTeams;
        public IReadOnlyList<IActive> RunCharacters; // Linear ordering in turn rotation. Rebuild when characters are removed.
        public bool BetweenTurns;

        public double WinCountdown;

        public string JoinHost;

        readonly HashSet<IEntity> pendingAdditions;
        readonly HashSet<IEntity> pendingRemovals;

        /// <summary>
        /// Folded into each tick's Elapse; ResetSim sets it to 1.
        /// </summary>
        public double PauseFactor;

        public SimStats Stats;

        public GameState(HashSet<IEntity> pendingAdditions, HashSet<IEntity> pendingRemovals)
        {
            this.pendingAdditions = pendingAdditions;
            this.pendingRemovals = pendingRemovals;
            Stats = new SimStats();
            MenuStack = new Stack<Menus>();
        }

        /// <summary>
        /// Returns false when the entity is already queued, since HashSet.Add rejects duplicates.
        /// </summary>
        public bool AddEntity(IEntity entity)
        {
            return pendingAdditions.Add(entity);
        }

        public bool RemoveEntity(IEntity entity)
        {
            return pendingRemovals.Add(entity);
        }
    }

    /// <summary>
    /// Debug counters filled by various systems; Game keeps EntityCount in step with reconciled
    /// additions and removals.
    /// </summary>
    public class SimStats
    {
        public double FPS;
        public double UPS;
        public int EntityCount;
        public int CollisionBoundingBoxCount;
        public int CollisionPerPixelCount;
        public int MobilesMoving;
        public int MobilesStationary;
        public readonly List<Rectangle> CollisionPixelBounds = new List<Rectangle>();
    }
}
