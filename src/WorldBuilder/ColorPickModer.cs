/*
 * Small menu that applies a chosen colour through the WorldBuildController, either to the current
 * frame or to all frames, by calling RealReplace with false or true. Update and Draw pass through
 * to the two BasicTextMenuItem entries, and HandleInput moves the highlight with wrap-around and
 * runs the selected item's action on activate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;
using Screens;

namespace WorldBuilder
{
    public class ColorPickModer
    {
        Color m_color;
        WorldBuildController m_controller;
        List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Index of the highlighted item; it starts at 0, matching the item activated in the
        /// constructor.
        /// </summary>
        int m_iSelected;

        SpriteInstance m_bg;
        public ColorPickModer(Color c,WorldBuildController controller)
	    {
            m_color = c;
            m_controller = controller;
            m_menuItems = new List<BasicTextMenuItem>();
            //for color change
            m_menuItems.Add(new BasicTextMenuItem("Replace This Frame", new MenuAction(ReplaceFrame)));
            m_menuItems.Add(new BasicTextMenuItem("Replace All Frames", new MenuAction(ReplaceAll)));

            // The background stays fixed at the world origin, while the items are drawn from the
            // camera position.
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000f);
            m_bg.SurfaceScale = new Vector2(450,200);
            m_bg.FlatColor = true;
            m_bg.Position = Vector2.Zero;

            m_menuItems[0].IsActivated = true;
	    }

        public void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }
        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);

            Vector2 itemPos = SceneRenderer.GetCameraPosition();
            //draw items
            for (int i = 0; i < m_menuItems.Count;i++ )
            {
                m_menuItems[i].Draw(gameTime, itemPos);
                // Items stack downward, each placed below the previous one by its own height.
                itemPos += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }
        public void HandleInput(TimeTracker gameTime)
        {
            // Down is checked first and wins if both are pressed; either one clears the old
            // highlight, wraps the index (Down on item 1 goes back to 0) and highlights the new
            // item.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
                return;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
                return;
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }

        }
        

        public void ReplaceFrame()
        {
            m_controller.RealReplace(m_color, false);
        }
        public void ReplaceAll()
        {
            m_controller.RealReplace(m_color, true);
        }
    }
}
