/*
 * Lays out a vertical list of menu items over a flat background panel, with an optional title
 * panel above it. Items are added in order and are addressed by that order when enabled or
 * disabled. SetRenderScale sizes both panels from the enabled items and the title. Draw then
 * anchors the panels near the screen's top-left and stacks the enabled items inside. Disabled
 * items are skipped everywhere: they take no space, get no input and are not drawn.
 */
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;

namespace Menu {
    public class MenuContainer {
        private List<MenuItem> m_menuItems;

        /// <summary>
        /// Main background panel. Its SurfaceScale is set only by SetRenderScale, so call that
        /// again after adding, enabling or disabling items.
        /// </summary>
        private SpriteInstance m_spr;
        /// <summary>
        /// Title panel, sized and drawn only when the title is non-null.
        /// </summary>
        private SpriteInstance m_spr2;
        private string m_title;

        public MenuContainer(string title) {
            m_title = title;

            m_spr = TextureContainer.GetSprite("images/menuBg", new Vector2(-300, -200), 100);
            m_spr.FlatColor = true;

            m_menuItems = new List<MenuItem>();

            m_spr2 = TextureContainer.GetSprite("images/menuBg", new Vector2(-300, -200), 100);
            m_spr2.FlatColor = true;
        }
        
        public void AddItem(MenuItem item) {
            m_menuItems.Add(item);
        }

        public void Disable(int index) {
            m_menuItems[index].Disabled = true;
        }
        
        public void Enable(int index) {
            m_menuItems[index].Disabled = false;
        }

        /// <summary>
        /// Width is the widest enabled item plus 70, and height is the sum of the enabled heights.
        /// For example, enabled sizes (100,20) and (150,30) give a panel of (220,50). The title
        /// panel is the title's bold width plus 30, by 50 high.
        /// </summary>
        public void SetRenderScale() {
            var max = new Vector2();
            for (int i = 0; i < m_menuItems.Count; i++) {
                if (!m_menuItems[i].Disabled) {
                    if (max.X <= m_menuItems[i].Size.X) {
                        max.X = m_menuItems[i].Size.X;
                    }
                    max.Y += m_menuItems[i].Size.Y;
                }
            }
            m_spr.SurfaceScale = max + new Vector2(70, 0);

            if (m_title != null) {
                m_spr2.SurfaceScale = new Vector2(SceneRenderer.GetStringWidth(fonts.Bold, m_title).X + 30, 50);
            }
        }

        public void HandleInput(TimeTracker gameTime) {
            for (int i = 0; i < m_menuItems.Count; i++) {
                if (!m_menuItems[i].Disabled) {
                    m_menuItems[i].HandleInput(gameTime);
                }
            }
        }

        public void Draw(TimeTracker gameTime) {
            m_spr.Draw(gameTime);
            // Adding half the panel size to the -0.4 screen offset puts the panel's corner, not
            // its centre, at 40% of the screen from the origin.
            m_spr.Position = new Vector2(-SceneRenderer.GetScreenDim().X * 0.4f + m_spr.WidthScale / 2, -SceneRenderer.GetScreenDim().Y * 0.4f + m_spr.SurfaceScale.Y / 2);
            if (m_title != null) {
                m_spr2.Draw(gameTime);
                m_spr2.Position = new Vector2(-SceneRenderer.GetScreenDim().X * 0.4f + m_spr2.WidthScale / 2, -SceneRenderer.GetScreenDim().Y * 0.4f + m_spr2.SurfaceScale.Y / 2);
                SceneRenderer.DrawStringCentered(fonts.Bold, m_title, m_spr2.Position, Color.Black, 1000);
                // Pushes the item panel down by the title panel's height so the two do not
                // overlap.
                m_spr.Position += new Vector2(0, m_spr2.SurfaceScale.Y);
            }

            // Starts at the panel's top-left corner, indented 30. Of the extra 70 width, this
            // leaves 40 at the right.
            var pos = m_spr.Position - m_spr.SurfaceScale / 2 + new Vector2(30, 0);
            for (int i = 0; i < m_menuItems.Count; i++) {
                if (!m_menuItems[i].Disabled) {
                    m_menuItems[i].Draw(pos, gameTime);
                    // Only enabled items advance the cursor, which matches the height summed in
                    // SetRenderScale.
                    pos += new Vector2(0, m_menuItems[i].Size.Y);
                }
            }
        }
    }
}
