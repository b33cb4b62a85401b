using Renderer;

namespace Screens
{
    /// <summary>
    /// A screen of the screen stack. A new screen pushes itself onto ScreenStorage, so callers
    /// only create it. The top screen gets input, updates and draws; a screen under it goes on
    /// updating or drawing only when its flags ask for that.
    /// </summary>
    public abstract class Screen
    {
        public Screen(bool updateWhenCovered, bool drawWhenCovered, bool inputWhenCovered)
        {
            UpdateWhenCovered = updateWhenCovered;
            DrawWhenCovered = drawWhenCovered;
            InputWhenCovered = inputWhenCovered;
            ScreenStorage.PushScreen(this);
        }

        public bool UpdateWhenCovered { get; private set; }
        public bool DrawWhenCovered { get; private set; }
        public bool InputWhenCovered { get; private set; }

        public abstract void Draw(TimeTracker gameTime);
        public abstract void Update(TimeTracker gameTime);
        public abstract void HandleInput(TimeTracker gameTime);

        /// <summary>
        /// Called when the screen above this one is popped, with the info that the pop was given.
        /// </summary>
        public virtual void OnRegainFocus(string applicatorInfo)
        {
        }
    }
}
