/*
 * Options screen for camera and music settings, showing a vertical list of text items with one
 * highlighted and the help lines for that item. HandleInput moves the highlight with wrap-around
 * and runs the item's action, which flips a SaveManager setting and relabels that item.
 * Sensitivity has no activation effect; it changes continuously with the left stick while its row
 * is highlighted.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Renderer;
using PixelAnimator3d;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Screens
{
    public class ControlOptMenu
    {
        List<BasicTextMenuItem> m_menuItems;
        int m_iSelected;

        SpriteInstance m_bg;
        SpriteInstance m_bg2;
        MenuAction m_returnAction;

        /// <summary>
        /// Help lines per item, kept in the same order and count as m_menuItems because Draw
        /// indexes both with m_iSelected.
        /// </summary>
        List<List<String>> m_toolDescriptions;
        
        public ControlOptMenu(MenuAction returnAction)
        {
            m_returnAction = returnAction;
            m_bg = TextureContainer.GetSprite("images/menuBg");
            m_bg.SurfaceScale = (new Vector2(400, 200));
            m_bg.FlatColor = true;
            m_bg.Position = new Vector2(0, -140);

            m_bg2 = TextureContainer.GetSprite("images/menuBg");
            m_bg2.SurfaceScale = (new Vector2(700, 120));
            m_bg2.FlatColor = true;
            m_bg2.Position = new Vector2(0, 220);


            m_menuItems = new List<BasicTextMenuItem>();
            m_toolDescriptions = new List<List<string>>();

            // The label truncates to two decimals: sensitivity 0.456 gives (int)45.6 = 45, then
            // 45/100f = 0.45.
            m_menuItems.Add(new BasicTextMenuItem("Sensitivity: "+(int)(SaveManager.CamSensitivity*100)/100f, new MenuAction(UpSensitivity)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Change how fast your camera turns.");
            m_toolDescriptions.Last().Add("Move left/right to change.");
            
            m_menuItems.Add(new BasicTextMenuItem("Invert Y: " + (SaveManager.InvertYAxis?"Yes":"No"), new MenuAction(InvertY)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Inverts the Y Axis of your");
            m_toolDescriptions.Last().Add("camera controls");
            
            m_menuItems.Add(new BasicTextMenuItem("Ambient Music: " + (SaveManager.BuildMusic ? "On" : "Off"), new MenuAction(BuildMusic)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Turns on/off the music in menus");
            m_toolDescriptions.Last().Add("and while editing");
            
            // Return reuses the caller's action, the same one HandleInput calls on back or start.
            m_menuItems.Add(new BasicTextMenuItem("Return", returnAction));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Return to previous menu");

            m_iSelected = 0;
            
            m_menuItems[0].IsActivated = true;
        }

        void BuildMusic()
        {
            SaveManager.BuildMusic = !SaveManager.BuildMusic;
            Game1.PlayAmbientTrack();

            // Relabels the selected row, which is this one because activation only comes from the
            // highlighted item.
            m_menuItems[m_iSelected].Text = ("Ambient Music: " + (SaveManager.BuildMusic?"On":"Off"));
        }

        void InvertY()
        {
            SaveManager.InvertYAxis = !SaveManager.InvertYAxis;

            m_menuItems[m_iSelected].Text = ("Invert Y: " + (SaveManager.InvertYAxis ? "Yes" : "No"));
        }

        /// <summary>
        /// Activating does nothing; the delegate exists so HandleInput can recognise the
        /// sensitivity row by comparing against it.
        /// </summary>
        void UpSensitivity()
        {

        }

        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_bg2.Draw(gameTime);

            // Help lines are placed at fixed positions, stacked 50 units apart from y 190.
            for (int a = 0; a < m_toolDescriptions[m_iSelected].Count; a++)
            {
                SceneRenderer.DrawStringCentered(fonts.OutlineVerdana20, m_toolDescriptions[m_iSelected][a], new Vector2(0, 190 + a * 50), Color.Black, 1000);
            }



            // Items start 200 units above the camera position and each is placed below the
            // previous one by its own height.
            Vector2 startPos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200);

            for (int a = 0; a < m_menuItems.Count; a++)
            {
                m_menuItems[a].Draw(gameTime, startPos);
                startPos += new Vector2(0, m_menuItems[a].Size.Y);
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // Start, B and Back all leave through the return action; only one branch of this chain
            // runs per call.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                m_returnAction();

            }
            else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;

                m_iSelected++;
                // Moving past the last item wraps to the first; the up branch wraps the other way.
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }

                m_menuItems[m_iSelected].IsActivated = true;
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
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].ActivationAction();
            }

            // Delegate equality matches the same target and method, so this is true only while the
            // sensitivity row is highlighted; it runs on every call, after any navigation above.
            if (m_menuItems[m_iSelected].ActivationAction == new MenuAction(UpSensitivity))
            {
                // Stick X is scaled by elapsed time: with FractionOfSecond 0.02 and full right
                // tilt (1), sensitivity rises by 0.01; the result is then clamped to 0..1.
                SaveManager.CamSensitivity += gameTime.FractionOfSecond * ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X / 2;

                if (SaveManager.CamSensitivity > 1)
                {
                    SaveManager.CamSensitivity = 1;
                }
                if (SaveManager.CamSensitivity < 0)
                {
                    SaveManager.CamSensitivity = 0;
                }

                m_menuItems[m_iSelected].Text = "Sensitivity: "+((int)(SaveManager.CamSensitivity * 100) / 100f);
            }
        }

        public void Update(TimeTracker gameTime)
        {
            for (int a = 0; a < m_menuItems.Count; a++)
            {
                m_menuItems[a].Update(gameTime);
            }
        }

    }
}
