using thaums.Physics;
using thaums.Render;

namespace thaums.Action
{
    /// <summary>
    /// A reactive entity, such as a spell, collides and acts for whoever cast it.
    /// </summary>
    interface IReactive : ICollidable
    {
        /// <summary>
        /// Required fields for updating.
        /// </summary>
        IEntity CastBy { get; }

        bool KillsTheMan { get; }
        bool ExplodesViolently { get; }

    }
}
