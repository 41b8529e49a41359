/*
 * Builds the user interface in immediate mode: each Update clears the display list passed in and
 * rebuilds it from scratch. Helpers such as Box, Label, Textbox, Menu and MenuItem read input and
 * emit draw commands in the same call. State.Mode picks which screen is laid out, and the top of
 * State.MenuStack picks which menu runs; menu choices push, pop or change the mode. Focus lives in
 * one activeElement value shared by all widgets, so a widget drawn later in a frame can take focus
 * set earlier. With the debug overlay on, collidables and per-pixel test regions are outlined in
 * screen space through the world transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using thaums.Action;
using thaums.Content;
using thaums.Physics;
using thaums.Render;

namespace thaums.GUI
{
    /// <summary>
    /// The entities supplied by the base system are the collidables that only the debug overlay in
    /// Update iterates.
    /// </summary>
    class UISystem : System<ICollidable>
    {
        private const int MAX_MENU_SIZE = 100;
        /// <summary>
        /// Tracks the focused widget as (owner, index); menus use the Menus value as owner, and the
        /// text box is only active when this equals ID(JoinMenu, 0).
        /// </summary>
        private ID activeElement;

        private readonly Input input;
        /// <summary>
        /// Owned by the caller; it is cleared at the start of every Update, so commands never carry
        /// over between frames.
        /// </summary>
        private readonly List<DisplayCommand> displayList;

        public UISystem(GameState state, Input input, List<DisplayCommand> displayList)
            : base(state)
        {
            this.input = input;
            this.displayList = displayList;
        }

        private Color ActiveBorderColor
        {
            get { return Color.DeepSkyBlue; }
        }

        private Color BorderColor
        {
            get { return State.DebugOverlay ? Color.SpringGreen : Color.WhiteSmoke; }
        }

        private Color TextColor
        {
            get { return State.DebugOverlay ? Color.SpringGreen : Color.WhiteSmoke; }
        }

        private Color OverlayColor
        {
            // Black scaled by 0.5 gives a half-transparent black, used to dim the screen behind
            // menus and panels.
            get { return Color.Black * 0.5f; }
        }

        /// <summary>
        /// Offsets bounds instead of placing them absolutely: Start leaves X/Y as given, and
        /// Center/End add the client position, so an incoming X acts as a margin. Example: width
        /// 200 centred in a client whose Center.X is 640 gives X = 0 + 640 - 100 = 540.
        /// </summary>
        private Rectangle Align(Rectangle bounds, Alignment horizontal = Alignment.Start, Alignment vertical = Alignment.Start)
        {
            if (horizontal == Alignment.Center)
            {
                bounds.X += State.ClientBounds.Center.X - bounds.Width / 2;
            }
            else if (horizontal == Alignment.End)
            {
                bounds.X += State.ClientBounds.Right - bounds.Width;
            }
            if (vertical == Alignment.Center)
            {
                bounds.Y += State.ClientBounds.Center.Y - bounds.Height / 2;
            }
            else if (vertical == Alignment.End)
            {
                bounds.Y += State.ClientBounds.Bottom - bounds.Height;
            }
            return bounds;
        }

        /// <summary>
        /// The fill is queued before the stroke, so the border comes after it in the list. The
        /// stroke is four solid strips of thickness pixels laid inside bounds (left, right, top,
        /// bottom), so the outline never enlarges the box.
        /// </summary>
        private void Box(Rectangle bounds, Color? stroke = null, Color? fill = null, int thickness = 1)
        {
            if (fill != null)
            {
                displayList.Add(DisplayCommand.Box(bounds, fill.Value));
            }

            if (stroke != null)
            {
                // Draw the stroke
                displayList.Add(DisplayCommand.Box(new Rectangle(bounds.Location, new Point(thickness, bounds.Height)), stroke.Value));
                displayList.Add(DisplayCommand.Box(new Rectangle(new Point(bounds.Right - thickness, bounds.Top), new Point(thickness, bounds.Height)), stroke.Value));
                displayList.Add(DisplayCommand.Box(new Rectangle(bounds.Location, new Point(bounds.Width, thickness)), stroke.Value));
                displayList.Add(DisplayCommand.Box(new Rectangle(new Point(bounds.Left, bounds.Bottom - thickness), new Point(bounds.Width, thickness)), stroke.Value));
            }
        }

        /// <summary>
        /// Edits text only while it holds focus, polling KeyHeld(..., true) for Back/Delete,
        /// period, the digit row, the numpad and letters. Each matching key changes one character
        /// per call, and letters are lowercased. The box is then drawn centred and lifted by its
        /// own height.
        /// </summary>
        private void Textbox(int font, ref string text)
        {
            // JoinMenu item 0 is also the first menu item, so the box is editable exactly while
            // that item is highlighted. Menu runs after Textbox, so focus taken on the menu's
            // first frame takes effect here on the next frame.
            var isActive = activeElement == new ID((int)Menus.JoinMenu, 0);

            if (isActive)
            {
                if (input.KeyHeld(Keys.Back, true) || input.KeyHeld(Keys.Delete, true))
                {
                    // Removes one trailing character and does nothing on an empty string.
                    if (text.Length > 0)
                        text = text.Substring(0, text.Length - 1);
                }
                if (input.KeyHeld(Keys.OemPeriod, true) || input.KeyHeld(Keys.Decimal, true))
                {
                    text += ".";
                }
                for (var key = Keys.D0; key <= Keys.D9; key++)
                {
                    if (input.KeyHeld(key, true))
                    {
                        // Keys D0..D9 are iterated as a contiguous range, so subtracting D0 gives
                        // the digit. Appending an int writes its decimal text; for example, D7 -
                        // D0 = 7 appends "7".
                        text += ((int)key - (int)Keys.D0);
                    }
                }
                for (var key = Keys.NumPad0; key <= Keys.NumPad9; key++)
                {
                    if (input.KeyHeld(key, true))
                    {
                        text += ((int)key - (int)Keys.NumPad0);
                    }
                }
                for (var key = Keys.A; key <= Keys.Z; key++)
                {
                    if (input.KeyHeld(key, true))
                    {
                        text += key.ToString().ToLower();
                    }
                }
            }

            // Measuring a space when text is empty keeps the box one line of the font tall instead
            // of collapsing it.
            var size = Align(new Rectangle(Point.Zero, Fonts.Data[font].MeasureString(string.IsNullOrEmpty(text) ? " " : text).ToPoint()), Alignment.Center, Alignment.Center);
            // Moving up by the box's own height puts its bottom edge on the vertical centre line
            // instead of straddling it.
            size.Offset(0, -size.Height);

            Box(size, isActive ? ActiveBorderColor : BorderColor, OverlayColor, 2);
            // The text is inset by 2 px on both axes to clear the 2 px border drawn above.
            displayList.Add(DisplayCommand.UIText(font, text, size.Location + new Point(2), TextColor));
        }

        /// <summary>
        /// Measures the text, aligns it against the client bounds, then adds offset, so offset is a
        /// shift from the aligned edge or centre.
        /// </summary>
        private void Label(int font, string text, Point? offset = null, Color? color = null, Alignment horizontal = Alignment.Start, Alignment vertical = Alignment.Start)
        {
            var size = new Rectangle(Point.Zero, Fonts.Data[font].MeasureString(text).ToPoint());
            size = Align(size, horizontal, vertical);
            size.Offset(offset ?? Point.Zero);

            displayList.Add(DisplayCommand.UIText(font, text, size.Location, color ?? TextColor));
        }

        /// <summary>
        /// Returns the index of the item activated this frame, or -1. Up/down on keyboard, D-pad or
        /// left stick moves focus only when this menu already owns it; otherwise the menu takes
        /// focus at item 0, which happens on the first frame it appears.
        /// </summary>
        private int Menu(Menus id, Vector2 offset, params string[] items)
        {
            var result = -1;
            if (activeElement.Owner == (int)id)
            {
                if (input.KeyPressed(Keys.Down) || input.PadPressed(Buttons.DPadDown)
                    || input.PadPressed(Buttons.LeftThumbstickDown))
                {
                    activeElement.Index++;
                }
                else if (input.KeyPressed(Keys.Up) || input.PadPressed(Buttons.DPadUp)
                    || input.PadPressed(Buttons.LeftThumbstickUp))
                {
                    activeElement.Index--;
                }

                // Keeps Index inside the item list. For example, Down on the last of 3 items gives
                // 3, which is clamped back to 2.
                activeElement.Index = MathHelper.Clamp(activeElement.Index, 0, items.Length - 1);
            }
            else
            {
                activeElement = new ID((int)id, 0);
            }

            // Block width is the widest item and block height the sum of item heights, both
            // measured in Choco72 and used to centre the whole list.
            var sizes = new Vector2[items.Length];
            var total = Vector2.Zero;
            for (var i = 0; i < items.Length; i++)
            {
                var size = Fonts.Data[Fonts.Choco72].MeasureString(items[i]);
                sizes[i] = size;
                total.Y += size.Y;
                total.X = MathHelper.Max(total.X, size.X);
            }

            // The block's top-left is placed so its middle sits on the client centre plus offset.
            // Example: centre (640,360) with a 400x216 block starts at (440,252).
            var pos = State.ClientBounds.Center.ToVector2() - (total / 2) + offset;
            for (var i = 0; i < items.Length; i++)
            {
                if (MenuItem(items[i], new ID((int)id, i), pos, sizes[i]))
                {
                    result = i;
                }
                // Items stack by their measured heights, so an item whose text begins with a
                // newline takes two lines and pushes later items down.
                pos.Y += sizes[i].Y;
            }

            if (input.KeyPressed(Keys.Escape) || input.PadPressed(Buttons.Start)
                 || input.PadPressed(Buttons.B))
            {
                // Back input pops whatever menu is on top and cancels any selection made in the
                // same frame. On the start screen, an emptied stack gets StartMenu pushed again on
                // the next frame.
                State.MenuStack.Pop();
                result = -1;
            }

            return result;
        }

        private int Menu(Menus id, params string[] items)
        {
            return Menu(id, Vector2.Zero, items);
        }

        /// <summary>
        /// Hovering over the item's bounds takes focus, overriding keyboard movement from earlier
        /// in the frame. The item reports activation when it holds focus and sees a left click,
        /// Enter or A, even if the mouse is elsewhere.
        /// </summary>
        private bool MenuItem(string text, ID id, Vector2 offset, Vector2 size)
        {
            var bounds = new Rectangle(offset.ToPoint(), size.ToPoint());
            // Mouse input
            if (input.MouseWithin(bounds))
            {
                activeElement = id;
            }
            displayList.Add(DisplayCommand.UIText(Fonts.Choco72, text, offset, activeElement == id ? ActiveBorderColor : TextColor));

            return activeElement == id && (input.MouseClicked(MouseButtons.Left) || input.KeyPressed(Keys.Enter) || input.PadPressed(Buttons.A));
        }

        /// <summary>
        /// The order matters: the list is cleared, then debug outlines, the screen for the current
        /// mode and finally the stats label are added. ExitApplication lays out no screen, and any
        /// GameMode not listed throws.
        /// </summary>
        public override void Update(Elapse delta)
        {
            displayList.Clear();

            /* NOTE: it's debatable whether these collision debug visualization things belong in UISystem.
             * maybe there should be a separate debug layer? that would also/instead be a good place for
             * things like tutorial text, input indicators, tweakables... */
            if (State.DebugOverlay)
            {
                var t = State.WorldTransform;

                foreach (var c in Entities)
                {
                    // Colour precedence: attached entities are gold whatever their collisions;
                    // otherwise an entity is red if it collided this frame or last, and green if
                    // not.
                    var col = c.CollidedThisFrame || c.CollidedLastFrame;
                    var color = c.AttachedTo != null
                        ? Color.Gold
                        : col
                            ? Color.Firebrick
                            : Color.SpringGreen;

                    // The label text is the entity's ToString, then its position to one decimal.
                    // The TTL to two decimals is added only when the entity has one.
                    var sb = new StringBuilder();
                    sb.Append(c);
                    sb.Append("\nX: ");
                    sb.Append(Math.Round(c.Location.X, 1));
                    sb.Append(" Y: ");
                    sb.Append(Math.Round(c.Location.Y, 1));
                    sb.Append("\n");
                    if (c.TTL != null)
                    {
                        sb.Append("TTL: ");
                        sb.Append(Math.Round(c.TTL.Value, 2));
                        if (c.IsRealtime)
                            sb.Append(" (realtime)");
                        sb.Append("\n");
                    }

                    // The label is anchored at Location.Y + Size.Y, the far Y edge of the box,
                    // then mapped to screen coordinates.
                    var labelPos = Vector2.Transform(new Vector2(c.Location.X, c.Location.Y + c.Size.Y), State.WorldTransform);
                    displayList.Add(DisplayCommand.UIText(Fonts.Choco12, sb.ToString(), labelPos, color));

                    // Both corners are transformed and width/height are taken from their
                    // difference, so the outline follows the transform's scale and translation.
                    var a = Vector2.Transform(c.Location, t);
                    var b = Vector2.Transform(c.Location + c.Size.ToVector2(), t);
                    var h = (int)(b.Y - a.Y);
                    var w = (int)(b.X - a.X);
                    Box(new Rectangle(a.ToPoint(), new Point(w, h)), stroke: color, thickness: 2);
                }

                var pixelTest = Color.Firebrick;
                // Alpha 96 of 255 turns the per-pixel collision regions into a translucent red
                // fill rather than solid blocks.
                pixelTest.A = 96;
                foreach (var b in State.Stats.CollisionPixelBounds)
                {
                    var a = Vector2.Transform(b.Location.ToVector2(), t);
                    var c = Vector2.Transform(b.Location.ToVector2() + b.Size.ToVector2(), t);
                    var h = (int)(c.Y - a.Y);
                    var w = (int)(c.X - a.X);
                    var split = new Rectangle(a.ToPoint(), new Point(w, h));
                    Box(split, fill: pixelTest, thickness: 2);
                }
            }

            switch (State.Mode)
            {
                case GameMode.BeginStartScreen:
                case GameMode.RunStartScreen:
                    LayoutStart();
                    break;
                case GameMode.BeginGame:
                case GameMode.RunGame:
                    LayoutGame();
                    break;
                case GameMode.EndGame:
                    LayoutWin();
                    break;

                case GameMode.ExitApplication:
                    break;

                default:
                    throw new Exception(string.Format("unknown gamestate {0}", State.Mode));
            }

            // Toggled after the outlines are drawn but before the stats label. On the frame F1
            // turns the overlay on, only the stats appear, and the outlines follow on the next
            // frame.
            if (input.KeyPressed(Keys.F1))
            {
                State.DebugOverlay = !State.DebugOverlay;
            }
            if (input.KeyPressed(Keys.F2))
            {
                State.DebugSlowTime = !State.DebugSlowTime;
            }

            // Assigned every frame, so it is true only on the frame F3 is pressed: consumers see a
            // one-frame pulse, not a toggle.
            State.DebugToggleVsync = input.KeyPressed(Keys.F3);

            if (State.DebugOverlay)
            {
                // Floors to one decimal; for example, 59.97 becomes 599.7, then 599, then 59.9.
                var fps = Math.Floor(State.Stats.FPS * 10) / 10;
                var ups = Math.Floor(State.Stats.UPS * 10) / 10;
                var entities = State.Stats.EntityCount;
                // The total counts both bounding-box and per-pixel tests, and the per-pixel share
                // is shown separately.
                var checks = State.Stats.CollisionBoundingBoxCount + State.Stats.CollisionPerPixelCount;
                var pixels = State.Stats.CollisionPerPixelCount;

                var bits = $"Simulation entities: {entities}\nCollision tests: {checks} ({pixels} per-pixel)\nFPS: {fps} ({ups})";
                if (State.PauseFactor < 1)
                    bits += $"\nPause factor: {State.PauseFactor}";

                // Start/End alignment puts the stats block in the top-right corner of the client
                // area.
                Label(Fonts.Choco18, bits, horizontal: Alignment.End, vertical: Alignment.Start);
            }
        }

        /// <summary>
        /// Dims the whole client area and draws the title, makes sure a menu is on the stack, then
        /// runs the top one. Host pops and begins a game, Join pushes JoinMenu, and Exit requests
        /// application exit.
        /// </summary>
        private void LayoutStart()
        {
            var bounds = State.ClientBounds;
            Box(bounds, fill: OverlayColor);
            Label(Fonts.AlphaWizard128, "\nTHAUMATURGES", horizontal: Alignment.Center, vertical: Alignment.Start);

            // Seeding the stack means that popping StartMenu with Escape only brings it back on
            // the next frame.
            if (State.MenuStack.Count == 0)
                State.MenuStack.Push(Menus.StartMenu);

            if (State.MenuStack.Any())
            {
                switch (State.MenuStack.Peek())
                {
                    case Menus.StartMenu:
                        switch (Menu(Menus.StartMenu, "Host Game", "Join Game", "Exit Game"))
                        {
                            case 0:
                                State.MenuStack.Pop();
                                State.Mode = GameMode.BeginGame;
                                break;
                            case 1:
                                State.MenuStack.Push(Menus.JoinMenu);
                                break;
                            case 2:
                                State.Mode = GameMode.ExitApplication;
                                break;
                        }
                        break;
                    case Menus.JoinMenu:
                        // The default address is filled in only when none is set, so edits persist
                        // in State across frames and reopenings.
                        if (State.JoinHost == null)
                            State.JoinHost = "127.0.0.1";
                        // Passed by ref so the edits land directly in State.JoinHost; ref requires
                        // it to be a field or variable, not a property.
                        Textbox(Fonts.Choco72, ref State.JoinHost);

                        // The leading newline makes the first item two lines tall. Its index 0 is
                        // the focus value that makes the text box editable.
                        switch (Menu(Menus.JoinMenu, "\nJoin", "Cancel"))
                        {
                            case 0:
                                // Join
                                break;
                            case 1:
                                State.MenuStack.Pop();
                                break;
                        }
                        break;

                    default:
                        throw new Exception("invalid menu");
                }
            }
        }

        /// <summary>
        /// When no menu is open, Escape or Start opens the in-game menu. With a menu open, the game
        /// view is dimmed and the menu runs; otherwise a character panel is drawn at the top-left.
        /// </summary>
        private void LayoutGame()
        {
            if (!State.MenuStack.Any())
            {
                if (input.PadPressed(Buttons.Start) || input.KeyPressed(Keys.Escape))
                {
                    State.MenuStack.Push(Menus.InGameMenu);
                }
            }

            if (State.MenuStack.Any())
            {
                var bounds = State.ClientBounds;
                Box(bounds, fill: OverlayColor);

                var activeMenu = State.MenuStack.Peek();
                switch (activeMenu)
                {
                    case Menus.InGameMenu:
                        switch (Menu(Menus.InGameMenu, "Resume Game", "Restart Game", "Exit Game"))
                        {
                            case 0:
                                State.MenuStack.Pop();
                                break;
                            case 1:
                                // Restart pops the menu and switches the mode back to BeginGame.
                                State.MenuStack.Pop();
                                State.Mode = GameMode.BeginGame;
                                break;
                            case 2:
                                State.Mode = GameMode.ExitApplication;
                                break;
                        }

                        break;
                    default:
                        throw new Exception("invalid menu");
                }
            } else {

                // The first pass sizes the panel. Active characters add their image height, every
                // character adds its title height plus a 2 px gap, and the width is the widest
                // image or title. Example: two 20 px titles, one active with a 64 px image, give Y
                // = 64 + 22 + 22 - 1 = 107.
                var size = Point.Zero;
                foreach (var c in State.RunCharacters.Where(c => c.IsActive))
                {
                    size.Y += c.Size.Y;
                }

                foreach (var c in State.RunCharacters)
                {
                    size.X = Math.Max(size.X, Math.Max(c.Size.X, (int)c.TitleSize18.X));
                    size.Y += (int)c.TitleSize18.Y + 2;
                }
                // Adds 2 px of horizontal padding and trims one pixel off the gap after the last
                // title.
                size.X += 2;
                size.Y -= 1;

                var bounds = new Rectangle(Point.Zero, size + new Point(1));
                Box(bounds, fill: OverlayColor);


                // The second pass walks the characters in the same order and advances pos.Y by the
                // same amounts as the sizing pass, so the frames tile the panel.
                var pos = Point.Zero;
                foreach (var c in State.RunCharacters)
                {
                    if (c.IsActive)
                    {
                        Label(Fonts.Choco18, c.Title, offset: new Point((size.X - (int)c.TitleSize18.X) / 2, pos.Y),
                            color: State.BetweenTurns ? BorderColor : ActiveBorderColor);
                        Box(new Rectangle(0, pos.Y, size.X, (int)c.TitleSize18.Y + c.Size.Y + 1), stroke: State.BetweenTurns ? BorderColor : ActiveBorderColor);
                        foreach (var d in c.GetDisplayList())
                        {
                            var copy = d;
                            // Only image commands are forwarded. Each gets a white shader effect
                            // and is shifted to centre the image horizontally beneath its title.
                            if (copy.Type == CommandType.DrawImage)
                            {
                                copy.ShaderEffect = new ShaderEffect(Color.White.PackedValue);
                                copy.Offset += new Vector2((size.X - c.Size.X) / 2 + 1, c.TitleSize18.Y + pos.Y);

                                displayList.Add(copy);
                            }
                        }

                        pos.Y += c.Size.Y;
                    }
                    else
                    {
                        Label(Fonts.Choco18, c.Title, offset: new Point((size.X - (int)c.TitleSize18.X) / 2, pos.Y),
                            color: BorderColor);
                        Box(new Rectangle(0, pos.Y, size.X, (int)c.TitleSize18.Y + 1), stroke: BorderColor);
                    }

                    pos.X = Math.Max(pos.X, Math.Max(c.Size.X, (int)c.TitleSize18.X));
                    pos.Y += (int)c.TitleSize18.Y + 2;
                }
            }
        }

        /// <summary>
        /// Clears any menus, then shows "&lt;team&gt; Win!" for the team that still has children,
        /// or "Draw!" when none does. Single requires exactly one such team.
        /// </summary>
        private void LayoutWin()
        {
            State.MenuStack.Clear();

            var winners = State.RunTeams.Where(c => c.Children.Count > 0);
            var msg = winners.Any() ? $"{winners.Single().Name} Win!" : "Draw!";

            Label(Fonts.Choco36, msg, horizontal: Alignment.Center, vertical: Alignment.Start);
        }
    }
}
