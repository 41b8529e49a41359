/*
 * Tracks the mouse, the keyboard and up to four game pads across frames, and turns their raw state
 * into edge-triggered presses and held-key repeats. Update must run once per frame before any
 * query: it takes snapshots of the devices, advances the per-key held counters, shifts the pad
 * states into last/this pairs and clears the handler flags. The handler flags let only the first
 * caller in a frame see a given key or button press, so two queries for the same input in one
 * frame don't both fire.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using thaums.GUI;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace thaums
{
    class Input
    {
        /// <summary>
        /// Both constants are counted in Update calls, not in time: a held key repeats on frame 25
        /// and then on every 4th frame after it (29, 33, ...).
        /// </summary>
        private const int KEY_REPEAT_DELAY = 25;
        private const int KEY_REPEAT_RATE = 4;

        MouseState mouse;
        readonly Dictionary<MouseButtons, bool> mouseWasDown;

        KeyboardState keyboard;
        readonly Dictionary<Keys, bool> keyWasDown;
        /// <summary>
        /// keyCounters holds how many consecutive Update calls each key has been down, reset to 0
        /// on release; keyHandlers records whether a query has already used the key this frame.
        /// </summary>
        readonly int[] keyCounters;
        readonly bool[] keyHandlers;

        readonly GamePadState[] padsThisFrame;
        readonly GamePadState[] padsLastFrame;
        readonly Dictionary<Buttons, bool>[] buttonHandlers;

        public Input()
        {
            // Keyboard and mouse set up.
            mouseWasDown = new Dictionary<MouseButtons, bool>();
            keyWasDown = new Dictionary<Keys, bool>();
            // The arrays are indexed by the Keys enum's integer value, so the 256 slots require
            // every value to be below 256.
            keyCounters = new int[256];
            keyHandlers = new bool[256];
            foreach (int keyInt in Enum.GetValues(typeof(Keys)))
            {
                keyCounters[keyInt] = 0;
                keyHandlers[keyInt] = false;
            }

            // Game pad set up.
            padsThisFrame = new GamePadState[4];
            padsLastFrame = new GamePadState[4];
            buttonHandlers = new Dictionary<Buttons, bool>[4];
            // The four pad slots match PlayerIndex One to Four, whose integer values are 0 to 3.
            for (int i = 0; i < 4; i++)
            {
                buttonHandlers[i] = new Dictionary<Buttons, bool>();
                foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
                {
                    buttonHandlers[i][button] = false;
                }
            }
        }

        public void Update()
        {
            // Handle mouse and keyboard.
            mouse = Mouse.GetState();

            keyboard = Keyboard.GetState();
            Keys[] keys = keyboard.GetPressedKeys();
            foreach (int keyInt in Enum.GetValues(typeof(Keys)))
            {
                keyHandlers[keyInt] = false;
                // Scans the pressed-key list once per enum value; a key found there increments its
                // counter, so its first frame down yields 1.
                if (Array.IndexOf(keys, (Keys)keyInt) == -1)
                {
                    keyCounters[keyInt] = 0;
                }
                else
                {
                    keyCounters[keyInt]++;
                }
            }

            // Handle game pads.
            for (int i = 0; i < 4; i++)
            {
                // Shifts before reading, so PadPressed compares this frame with the previous one;
                // on the first Update the previous state is the default state, with every button
                // released.
                padsLastFrame[i] = padsThisFrame[i];
                padsThisFrame[i] = GamePad.GetState((PlayerIndex)i);

                foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
                {
                    buttonHandlers[i][button] = false;
                }
            }
        }

        public void NotifyAdded(IEntity entity)
        { }

        public void NotifyRemoved(IEntity entity)
        { }

        /// <summary>
        /// Reports a click on release, not on press: a call that sees the button down records it,
        /// and a later call that sees it up returns true once. The state changes only when this
        /// method is called, and every caller for the same button shares one record.
        /// </summary>
        public bool MouseClicked(MouseButtons button)
        {
            bool clicked = false;
            // Any button other than Left reads the right button's state.
            var state = (button == MouseButtons.Left ? mouse.LeftButton : mouse.RightButton);

            if (!mouseWasDown.ContainsKey(button))
            {
                mouseWasDown[button] = false;
            }

            if (!mouseWasDown[button] && state == ButtonState.Pressed)
            {
                mouseWasDown[button] = true;
            }
            else if (mouseWasDown[button] && state == ButtonState.Released)
            {
                mouseWasDown[button] = false;
                clicked = true;
            }

            return clicked;
        }

        /// <summary>
        /// Tests against the mouse position taken at the last Update.
        /// </summary>
        public bool MouseWithin(Rectangle bounds)
        {
            return bounds.Contains(mouse.Position);
        }

        /// <summary>
        /// Retrieves whether a key was pressed this frame.
        /// </summary>
        public bool KeyPressed(Keys key)
        {
            bool pressed = false;

            if (!keyWasDown.ContainsKey(key))
                keyWasDown[key] = false;

            // Returns true only when the key is down, was not down at the last call, and has not
            // been used by another query this frame; keyWasDown clears once a call sees the key
            // up.
            if (!keyWasDown[key] && !keyHandlers[(int)key] && keyboard.IsKeyDown(key))
            {
                keyHandlers[(int)key] = true;
                keyWasDown[key] = true;
                pressed = true;
            }
            else if (keyWasDown[key] && keyboard.IsKeyUp(key))
            {
                keyWasDown[key] = false;
            }

            return pressed;
        }

        /// <summary>
        /// Retrieves whether a key is being held this frame.
        /// 
        /// If repeatDelay is true, the key is automatically repressed
        /// after some short initial delay.
        /// </summary>
        public bool KeyHeld(Keys key, bool repeatDelay = true)
        {
            // Returns false if KeyPressed or an earlier KeyHeld already handled the key this
            // frame, and marks the key handled even when the result turns out false.
            if (keyHandlers[(int)key])
                return false;

            keyHandlers[(int)key] = true;

            int counter = keyCounters[(int)key];
            if (counter > 0)
            {
                // A counter of 1 is the first frame down and always counts; with repeatDelay
                // false, every held frame returns true.
                if (counter == 1)
                    return true;

                if (!repeatDelay ||
                    (counter >= KEY_REPEAT_DELAY && (counter - KEY_REPEAT_DELAY) % KEY_REPEAT_RATE == 0))
                    return true;
            }

            return false;
        }

        public bool PadPressed(PlayerIndex player, Buttons button)
        {
            // The player's integer value indexes the four-slot arrays directly.
            GamePadState buttons = padsThisFrame[(int)player];
            GamePadState prev = padsLastFrame[(int)player];

            // True only on the frame the button goes from up to down, and only for the first
            // caller in that frame.
            if (!buttonHandlers[(int)player][button]
                && !prev.IsButtonDown(button) && buttons.IsButtonDown(button))
            {
                buttonHandlers[(int)player][button] = true;
                return true;
            }

            return false;
        }

        public bool PadPressed(Buttons button)
        {
            // Checks pads in order One to Four and stops at the first connected pad that reports
            // the press; pads later in the order are not queried, so their handler flags stay
            // clear for other callers.
            return (padsThisFrame[0].IsConnected && PadPressed(PlayerIndex.One, button))
                || (padsThisFrame[1].IsConnected && PadPressed(PlayerIndex.Two, button))
                || (padsThisFrame[2].IsConnected && PadPressed(PlayerIndex.Three, button))
                || (padsThisFrame[3].IsConnected && PadPressed(PlayerIndex.Four, button));
        }
    }
}
