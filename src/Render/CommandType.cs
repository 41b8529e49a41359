/*
 * Kinds of drawing a display command can name: image, text or box.
 */
namespace thaums.Render
{
    enum CommandType
    {
        DrawImage,
        DrawText,
        DrawBox
    }
}
