// Stands in for XNA 4.0's GamerServices Guide (Xbox system UI: on-screen keyboard, trial check,
// marketplace, sign-in), which MonoGame lacks. The keyboard reads and draws through GamerServicesComponent.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("PixelAnimator3d.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system UI: text entry, the trial check and the (absent) store and sign-in panes.
    /// </summary>
    public static class Guide
    {
        private static KeyboardInput m_keyboard;

        /// <summary>
        /// True while the keyboard is open; the game then skips its own input.
        /// </summary>
        public static bool IsVisible
        {
            get { return m_keyboard != null; }
        }

        /// <summary>
        /// The purchase check: true (unpaid). Only a test may set it.
        /// </summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// No sign-in service: the local profile is always signed in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>
        /// No store: buys nothing, and trial stays on.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// No invitation service: does nothing.
        /// </summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        /// <summary>
        /// Opens the keyboard with the default text; the callback runs on the game's thread once
        /// Enter or Escape closes it.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            m_keyboard = new KeyboardInput(title, description, defaultText ?? "", callback, state);
            return m_keyboard;
        }

        /// <summary>
        /// The text entered, or null when the keyboard was cancelled.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            KeyboardInput input = (KeyboardInput)result;
            return input.Cancelled ? null : input.Text;
        }

        /// <summary>
        /// The open keyboard, or null.
        /// </summary>
        internal static KeyboardInput Keyboard
        {
            get { return m_keyboard; }
        }

        /// <summary>
        /// One typed character: Backspace removes one, Enter completes, Escape cancels, others are added.
        /// </summary>
        internal static void TypeCharacter(char c)
        {
            if (m_keyboard == null || m_keyboard.IsCompleted)
            {
                return;
            }
            if (c == '\b' && m_keyboard.Text.Length > 0)
            {
                m_keyboard.Text = m_keyboard.Text.Substring(0, m_keyboard.Text.Length - 1);
            }
            else if (c == '\r' || c == '\u001b')
            {
                m_keyboard.Cancelled = c == '\u001b';
                m_keyboard.Complete();
            }
            else if (!char.IsControl(c))
            {
                m_keyboard.Text += c;
            }
        }

        /// <summary>
        /// Closes a completed keyboard and calls its callback (from the game's Update).
        /// </summary>
        internal static void Update()
        {
            KeyboardInput done = m_keyboard;
            if (done != null && done.IsCompleted)
            {
                m_keyboard = null;
                done.Callback?.Invoke(done);
            }
        }
    }

    /// <summary>
    /// An open keyboard and, once completed, its result.
    /// </summary>
    internal sealed class KeyboardInput : IAsyncResult
    {
        private readonly ManualResetEvent m_done = new ManualResetEvent(false);

        public KeyboardInput(string title, string description, string text, AsyncCallback callback, object state)
        {
            Title = title;
            Description = description;
            Text = text;
            Callback = callback;
            AsyncState = state;
        }

        public string Title { get; }
        public string Description { get; }
        public string Text { get; set; }
        public bool Cancelled { get; set; }
        public AsyncCallback Callback { get; }
        public object AsyncState { get; }
        public bool IsCompleted { get; private set; }
        public bool CompletedSynchronously
        {
            get { return false; }
        }
        public WaitHandle AsyncWaitHandle
        {
            get { return m_done; }
        }

        public void Complete()
        {
            IsCompleted = true;
            m_done.Set();
        }
    }
}
