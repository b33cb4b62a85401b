/*
 * Reads all four game pads on each UpdateInput call and keeps the states from the call before, so
 * that the Pressed queries see a button go down between two calls and the Holding queries see it
 * stay down. Pad 0 is rebuilt with the keyboard merged in, so queries on index 0 answer for keys
 * and pad together. The queries read only the shared static arrays. UpdateInput must therefore run
 * once a frame, before any query: a second call in the same frame makes every press vanish.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Renderer
{
    /// <summary>
    /// The Xbox controller as a device: reads the four game pads once a frame, with the keyboard
    /// acting as pad 0 (PlayerIndex.One). Pressed* is true on the frame a button goes down,
    /// Holding* while it is held.
    /// </summary>
    public static class ControlManager
    {
        private const int PAD_COUNT = 4;
        /// <summary>
        /// A stick counts as pressed in a direction when its dot product with that direction
        /// crosses above this value.
        /// </summary>
        private const float STICK_PRESS = 0.5f;

        /// <summary>
        /// The keys that stand for the pad 0 buttons.
        /// </summary>
        private static readonly Dictionary<Buttons, Keys[]> m_keyButtons = new Dictionary<Buttons, Keys[]>
        {
            { Buttons.A, new[] { Keys.Enter, Keys.Space } },
            { Buttons.B, new[] { Keys.Escape } },
            { Buttons.X, new[] { Keys.X } },
            { Buttons.Y, new[] { Keys.Y } },
            { Buttons.Start, new[] { Keys.Tab } },
            { Buttons.Back, new[] { Keys.Back } },
            { Buttons.LeftShoulder, new[] { Keys.Q } },
            { Buttons.RightShoulder, new[] { Keys.E } },
            { Buttons.LeftTrigger, new[] { Keys.Z } },
            { Buttons.RightTrigger, new[] { Keys.C } },
            { Buttons.LeftStick, new[] { Keys.F } },
            { Buttons.RightStick, new[] { Keys.H } },
            { Buttons.DPadUp, new[] { Keys.Up } },
            { Buttons.DPadDown, new[] { Keys.Down } },
            { Buttons.DPadLeft, new[] { Keys.Left } },
            { Buttons.DPadRight, new[] { Keys.Right } },
        };

        /// <summary>
        /// Indexed by PlayerIndex value, 0 to 3; any other controlIndex throws
        /// IndexOutOfRangeException in every query.
        /// </summary>
        private static GamePadState[] m_current = new GamePadState[PAD_COUNT];
        private static GamePadState[] m_previous = new GamePadState[PAD_COUNT];

        /// <summary>
        /// The pad that drives the menus.
        /// </summary>
        public static int ActiveMenuIndex { get; set; }

        public static void Initialize()
        {
            ActiveMenuIndex = 0;
        }

        public static void UpdateInput(GameTime gameTime)
        {
            UpdateInput(Keyboard.GetState());
        }

        /// <summary>
        /// Reads the pads, folding the keyboard into pad 0.
        /// </summary>
        internal static void UpdateInput(KeyboardState keys)
        {
            for (int i = 0; i < PAD_COUNT; i++)
            {
                // Copying before reading is what keeps the edge detection: previous must be last
                // frame's already merged state.
                m_previous[i] = m_current[i];
                m_current[i] = GamePad.GetState((PlayerIndex)i);
            }
            GamePadState pad = m_current[0];
            // Buttons is a flags enum, so held starts empty and gathers bits.
            Buttons held = 0;
            foreach (KeyValuePair<Buttons, Keys[]> button in m_keyButtons)
            {
                // Only buttons listed in m_keyButtons are carried into pad 0's rebuilt state; any
                // other pad button is dropped.
                if (pad.IsButtonDown(button.Key) || System.Array.Exists(button.Value, keys.IsKeyDown))
                {
                    held |= button.Key;
                }
            }
            // WASD is added to the pad's left stick and IJKL to the right stick.
            Vector2 left = pad.ThumbSticks.Left + KeyStick(keys, Keys.A, Keys.D, Keys.W, Keys.S);
            Vector2 right = pad.ThumbSticks.Right + KeyStick(keys, Keys.J, Keys.L, Keys.I, Keys.K);
            // When the trigger counts as a held button, through its key or the pad, its value is
            // forced to 1; otherwise the analog value is kept.
            float leftTrigger = (held & Buttons.LeftTrigger) != 0 ? 1 : pad.Triggers.Left;
            float rightTrigger = (held & Buttons.RightTrigger) != 0 ? 1 : pad.Triggers.Right;
            // Storing the merged state means the next call copies it into m_previous[0], so
            // keyboard presses get edges too.
            m_current[0] = new GamePadState(new GamePadThumbSticks(left, right), new GamePadTriggers(leftTrigger, rightTrigger),
                new GamePadButtons(held), pad.DPad);
        }

        private static Vector2 KeyStick(KeyboardState keys, Keys left, Keys right, Keys up, Keys down)
        {
            // Up is +Y, matching PressedUp; opposite keys cancel, e.g. A and D together give X =
            // 0, while D alone gives (1, 0).
            return new Vector2((keys.IsKeyDown(right) ? 1 : 0) - (keys.IsKeyDown(left) ? 1 : 0),
                (keys.IsKeyDown(up) ? 1 : 0) - (keys.IsKeyDown(down) ? 1 : 0));
        }

        /// <summary>
        /// The index of a pad that pressed a button this frame, else -1.
        /// </summary>
        public static int DetectInput()
        {
            // Pads are scanned from 0 upward, so when two pads press in the same frame the lower
            // index is returned.
            for (int i = 0; i < PAD_COUNT; i++)
            {
                foreach (Buttons button in m_keyButtons.Keys)
                {
                    if (PressedButton(i, button))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static PlayerIndex GetPlayerIndex(int controlIndex)
        {
            return (PlayerIndex)controlIndex;
        }

        public static int GetControllerIndex(PlayerIndex playerIndex)
        {
            return (int)playerIndex;
        }

        public static bool PressedButton(int controlIndex, Buttons button)
        {
            // True for one frame only: a button held over two calls is down in both states.
            return m_current[controlIndex].IsButtonDown(button) && m_previous[controlIndex].IsButtonUp(button);
        }

        public static bool HoldingButton(int controlIndex, Buttons button)
        {
            return m_current[controlIndex].IsButtonDown(button);
        }

        public static bool PressedActivate(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.A);
        }

        public static bool PressedBackButton(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.Back);
        }

        public static bool PressedStart(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.Start);
        }

        /// <summary>
        /// The D-pad or the left stick went up this frame.
        /// </summary>
        public static bool PressedUp(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.DPadUp) || PressedStick(controlIndex, Vector2.UnitY);
        }

        public static bool PressedDown(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.DPadDown) || PressedStick(controlIndex, -Vector2.UnitY);
        }

        public static bool PressedLeft(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.DPadLeft) || PressedStick(controlIndex, -Vector2.UnitX);
        }

        public static bool PressedRight(int controlIndex)
        {
            return PressedButton(controlIndex, Buttons.DPadRight) || PressedStick(controlIndex, Vector2.UnitX);
        }

        private static bool PressedStick(int controlIndex, Vector2 direction)
        {
            // Example: previous Y = 0.3 and current Y = 0.8 gives an up press; a diagonal of (0.6,
            // 0.6) passes 0.5 for both up and right in the same frame.
            return Vector2.Dot(m_current[controlIndex].ThumbSticks.Left, direction) > STICK_PRESS &&
                Vector2.Dot(m_previous[controlIndex].ThumbSticks.Left, direction) <= STICK_PRESS;
        }

        /// <summary>
        /// How far left the D-pad or left stick is held, from 0 to 1.
        /// </summary>
        public static float HoldingLeft(int controlIndex)
        {
            // The D-pad gives a full 1; otherwise the stick's leftward part is used, e.g. X = -0.7
            // gives 0.7, and a rightward stick gives 0.
            return HoldingButton(controlIndex, Buttons.DPadLeft) ? 1 : MathHelper.Max(0, -LeftStick(controlIndex).X);
        }

        public static float HoldingRight(int controlIndex)
        {
            return HoldingButton(controlIndex, Buttons.DPadRight) ? 1 : MathHelper.Max(0, LeftStick(controlIndex).X);
        }

        /// <summary>
        /// How far the trigger is pulled, from 0 to 1.
        /// </summary>
        public static float TriggerVal(int controlIndex, Buttons trigger)
        {
            GamePadTriggers triggers = m_current[controlIndex].Triggers;
            // Any button other than LeftTrigger returns the right trigger.
            return trigger == Buttons.LeftTrigger ? triggers.Left : triggers.Right;
        }

        public static Vector2 LeftStick(int controlIndex)
        {
            // For pad 0 this already includes the WASD keys, so it can reach past the pad stick's
            // own values.
            return m_current[controlIndex].ThumbSticks.Left;
        }

        public static Vector2 RightStick(int controlIndex)
        {
            return m_current[controlIndex].ThumbSticks.Right;
        }
    }
}
