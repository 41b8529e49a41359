using thaums.Physics;
using thaums.Render;
using Microsoft.Xna.Framework;

namespace thaums.Action
{
    /// <summary>
    /// An active entity obeys physics, draws itself and belongs to a team.
    /// </summary>
    interface IActive : IPhysical, IRenderable
    {
        /// <summary>
        /// Required fields for updating.
        /// </summary>
        Team Team { get; }

        string Title { get; }
        /// <summary>
        /// Title measured at two font sizes, so drawing need not measure it each frame.
        /// </summary>
        Vector2 TitleSize12 { get; }
        Vector2 TitleSize18 { get; }

        // State fields
        bool IsActive { get; set; }

    }
}
