/*
 * Contract for entities that supply a sequence of display commands when asked.
 */
namespace thaums.Render
{
    interface IRenderable : IEntity
    {
        System.Collections.Generic.IEnumerable<DisplayCommand> GetDisplayList();
    }
}
