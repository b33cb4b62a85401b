/*
 * Shows a vertical menu of six bundled sample scenes plus Cancel over a backdrop, and opens the
 * chosen sample for automatic playback. The constructor fills m_fileList and m_iconImageButtons in
 * the same order, so a button's index also indexes its file path. Cancel sits after the six and
 * calls Return instead of Load. HandleInput moves m_iIndex and fires the selected button's action,
 * and Draw scrolls the list around m_iIndex. Both Load and Return pop this screen before building
 * the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;

namespace Screens
{
    public class LoadSampleScreen : Screen
    {
        /// <summary>
        /// Relative paths opened by Load; entry i belongs to button i, so both lists must stay in
        /// the same order.
        /// </summary>
        private List<string> m_fileList;
        private List<BasicTextMenuItem> m_iconImageButtons;
        /// <summary>
        /// Selected button, kept within 0..Count-1 by the wrap-around in HandleInput; the button at
        /// this index is the only one with IsActivated set.
        /// </summary>
        private int m_iIndex;
        private GraphicsDevice device;
        private Renderer.SpriteInstance m_bg;
        private BackdropCubes m_cubes;

        public LoadSampleScreen(GraphicsDevice gd, BackdropCubes cubes) : base(false, false, false)
        {
            m_fileList = new List<string>();
            m_fileList.Add("Samples/MineCrazy");
            m_fileList.Add("Samples/Beach Girls");
            m_fileList.Add("Samples/Dance Party");
            m_fileList.Add("Samples/Space Flying Freestylin");
            m_fileList.Add("Samples/Zombies");
            m_fileList.Add("Samples/GameDev At Work");

            m_bg = Renderer.TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 100);
            m_bg.SurfaceScale = new Vector2(850, 800);
            m_bg.FlatColor = true;

            m_cubes = cubes;

            device = gd;
            m_iconImageButtons = new List<BasicTextMenuItem>();
            m_iIndex = 0;
            List<string> readList = new List<string>();
            readList.Add("MineCrazy");
            readList.Add("Beach Girls");
            readList.Add("Dance Party");
            readList.Add("Space Flying Freestylin");
            readList.Add("Zombies");
            readList.Add("GameDev At Work");
            for (int i = 0; i < readList.Count; i++)
            {
                m_iconImageButtons.Add(new BasicTextMenuItem(readList[i],
                                                    new MenuAction(Load)));
            }
            m_iconImageButtons.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));
            m_iconImageButtons[0].IsActivated = true;
        }
        public void Return()
        {
            ScreenStorage.PopScreen("");
            // The new MenuScreen gets the same device and backdrop cubes, so the backdrop carries
            // over; the object isn't stored here.
            new MenuScreen(device, m_cubes);
        }
        public void Load()
        {
            ScreenStorage.PopScreen("");
            m_cubes.RestoreState();
            // Only the six sample buttons call Load, so m_iIndex is 0..5 here and the m_fileList
            // lookup stays in range; the file is opened as a stream and read as binary by
            // SceneEditor.
            StreamReader reader = new StreamReader(m_fileList[m_iIndex]);
            BinaryReader br = new BinaryReader(reader.BaseStream);
            SceneEditor viddy = new SceneEditor(br, "", device, null, null, null);
            viddy.DisplayName = m_iconImageButtons[m_iIndex].Text;
            viddy.PlayScene();
            viddy.IsAutoPlayed = true;
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_cubes.Draw(gameTime);

            Vector2 drawOffset = Renderer.SceneRenderer.GetCameraPosition() + new Vector2(0, -200);
            // Scrolls the list up once the selection is past the third row, so the selection stays
            // on that row. For example, m_iIndex 5 with rows 40 high gives -(5-2)*40 = -120.
            // Indices 0 to 2 give zero or a positive value, which Math.Min clamps to 0. The row
            // height comes from the first button only.
            drawOffset += new Vector2(0, Math.Min(0, -(m_iIndex - 2) * m_iconImageButtons[0].Size.Y));
            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Draw(gameTime, drawOffset);
                drawOffset += new Vector2(0, m_iconImageButtons[i].Size.Y);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);
            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Update(gameTime);
            }
        }
        public override void HandleInput(TimeTracker gameTime)
        {
            // Start, B or Back cancels; the early return skips the navigation and activate checks
            // for this frame.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) ||
                ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) ||
                ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                Return();
                return;
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iIndex++;
                if (m_iIndex >= m_iconImageButtons.Count)
                    m_iIndex = 0;
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iIndex--;
                if (m_iIndex < 0)
                    m_iIndex = m_iconImageButtons.Count - 1;
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }
            // This check isn't chained to the Up/Down checks, so a move and an activate in the
            // same frame fire the newly selected button.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].ActivationAction();
            }
        }
    }
}
