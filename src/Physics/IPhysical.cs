namespace thaums.Physics
{
    /// <summary>
    /// This interface establishes the contract that
    /// any entity that behaves according to the laws
    /// of motion must adhere to.
    /// </summary>
    interface IPhysical : IMobile, ICollidable
    {
        /// <summary>
        /// Required fields for updating.
        /// </summary>
        float Mass { get; }
        /// <summary>
        /// Mass and friction scale how forces and contact slow the entity.
        /// </summary>
        float Friction { get; }

    }
}
