/*
 * Base for entries stacked by MenuContainer. Subclasses must handle input and set m_size, which
 * drives layout; drawing is optional.
 */
using Renderer;
using Microsoft.Xna.Framework;

namespace Menu {
    public abstract class MenuItem {
        protected Vector2 m_size;
        public Vector2 Size {
            get { return m_size; }
        }
        public bool Disabled { get; set; }
        public abstract void HandleInput(TimeTracker gameTime);
        public virtual void Draw(Vector2 pos, TimeTracker gameTime) {
            
        }
    }
}
