/*
 * Asks whether to remove the currently chosen object from the scene and passes the answer to a
 * SceneBuildController. Each frame the owner calls Update to animate the two items, HandleInput to
 * move a wrapping selection between No and Yes or run the selected item's action, and Draw to
 * paint the background, prompt and items. The selection index and the items' IsActivated flags
 * change together, so exactly one item is highlighted at any time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Screens
{
    /// <summary>
    /// Not a Screen, so its owner must call Update, HandleInput and Draw. The answer goes straight
    /// to the controller through CancelDelete or RemoveInstance; no screen is popped.
    /// </summary>
    public class DeleteFromSceneConf
    {
        List<BasicTextMenuItem> m_menuItems;
        SpriteInstance m_bg;
        string m_deleteText;
        /// <summary>
        /// Index into m_menuItems: 0 is No and 1 is Yes. The item at this index is the only one
        /// with IsActivated set.
        /// </summary>
        int m_iSelected;
        /// <summary>
        /// Receives the answer. Cancel calls its CancelDelete and Confirm calls its RemoveInstance.
        /// </summary>
        SceneBuildController m_controller;

        public DeleteFromSceneConf(SceneBuildController controller)
        {
            m_controller = controller;
            m_deleteText = "Are you sure you want to\ndelete this object from\nyour scene?";
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(500.0f, 300.0f);
            m_bg.FlatColor = true;
            // Fixed at construction, while the text and items follow the camera each draw.
            m_bg.Position = SceneRenderer.GetCameraPosition() + new Vector2(0.0f, 50.0f);
            m_menuItems = new List<BasicTextMenuItem>();
            // "No" comes first and starts selected, so an immediate activate does not remove the
            // object.
            m_menuItems.Add(new BasicTextMenuItem("No", new MenuAction(Cancel)));
            m_menuItems.Add(new BasicTextMenuItem("Yes", new MenuAction(Confirm)));
            m_iSelected = 0;
            m_menuItems[0].IsActivated = true;
        }

        public void Update(TimeTracker gameTime)
        {
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // Start, B and Back all act as No.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                this.Cancel();
            }
            else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                // Wraps at the end. For example, Down from Yes gives 2, which equals Count, so the
                // selection goes back to No at 0.
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                // Wraps at the start. For example, Up from No gives -1, so the selection moves to
                // the last index, 1, which is Yes.
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                // Runs Cancel or Confirm through the item's MenuAction. This class keeps no closed
                // flag, so it keeps answering input for as long as its owner calls it.
                m_menuItems[m_iSelected].ActivationAction.Invoke();
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            // The prompt is centered on the current camera each draw, so it can move away from
            // m_bg, which keeps its construction-time position.
            SceneRenderer.DrawStringCentered(fonts.menuFont, m_deleteText, SceneRenderer.GetCameraPosition());
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                // No is drawn at the camera plus 90 and Yes at the camera plus 140.
                m_menuItems[i].Draw(gameTime, SceneRenderer.GetCameraPosition() + new Vector2(0.0f, 90.0f + 50.0f * i));
            }
        }

        public void Cancel()
        {
            m_controller.CancelDelete();
        }

        public void Confirm()
        {
            m_controller.RemoveInstance();
        }
    }
}
