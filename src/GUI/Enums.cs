/*
 * Three enumerations naming menu screens, mouse buttons and alignment positions.
 */
namespace thaums.GUI
{
    enum Menus
    {
        StartMenu,
        JoinMenu,
        InGameMenu
    }

    enum MouseButtons
    {
        Left,
        Right
    }

    enum Alignment
    {
        Start,
        Center,
        End
    }
}
