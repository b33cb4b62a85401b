/*
 * Lets the player mix a flat colour with red, green and blue sliders and pick one of sixteen cells
 * in a 4 by 4 grid, all with one cursor. HandleInput moves that cursor over a single row index:
 * the first rows are the sliders and the rest are grid rows. Input on a slider row is passed to
 * that slider, and the slider's Change callback writes straight into the swatch sprite's colour.
 * Callers read Material and Surface, and poll IsDone, which turns true when B is pressed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using Menu.Tools;

namespace Menu
{
    public class MaterialEditor
    {
        /// <summary>
        /// Grid cells indexed [column][row]. The outer Count (4) is the column count and each inner
        /// Count (4) is the row count.
        /// </summary>
        List<List<SpriteInstance>> m_selectionTypes;
        List<SliderItem> m_sliders;
        /// <summary>
        /// m_iYSel runs from 0 to 6: rows 0 to 2 are sliders and rows 3 to 6 are grid rows. m_iXSel
        /// is the grid column and is not read while the cursor is on a slider.
        /// </summary>
        int m_iXSel, m_iYSel;
        SpriteInstance m_selector,m_selectedMaterial,m_activeColor;

        /// <summary>
        /// Chosen cell stored as column + 4 * row, so it is 0 to 15 once a cell is activated.
        /// </summary>
        int m_iSelectedIcon;
        public MaterialEditor()
        {
            m_iXSel = 0;
            m_iYSel = 0;
            m_selector = TextureContainer.GetSprite("images/whitesquare", new Vector2(), 20001);
            m_activeColor = TextureContainer.GetSprite("images/whitesquare", new Vector2(0, -200), 20000);
            m_activeColor.SurfaceScale = new Vector2(100, 100);
            m_selectedMaterial = TextureContainer.GetSprite("images/whitesquare", new Vector2(), 16000);
            m_selectedMaterial.SurfaceScale = new Vector2(100, 100);
            m_selector.SurfaceScale = new Vector2(30, 30);
            
            m_selectedMaterial.FlatColor = true;
            m_selector.FlatColor = true;
            m_activeColor.FlatColor = true;

            m_sliders = new List<SliderItem>();
            m_sliders.Add(new SliderItem("Red", new SliderItem.ChangeAction(ChangeRed), 0, 255, 50, 255));
            m_sliders.Add(new SliderItem("Green", new SliderItem.ChangeAction(ChangeGreen), 0, 255, 50, 255));
            m_sliders.Add(new SliderItem("Blue", new SliderItem.ChangeAction(ChangeBlue), 0, 255, 50, 255));

            m_selectionTypes = new List<List<SpriteInstance>>();
            Vector2 topLeft = new Vector2(-100, -100);
            for (int x = 0; x < 4; x++)
            {
                m_selectionTypes.Add(new List<SpriteInstance>());
                for (int y=0;y <4; y++)
                {
                    m_selectionTypes[x].Add(TextureContainer.GetSprite("images/whitesquare", new Vector2(), 20000));
                    m_selectionTypes[x][y].SurfaceScale = new Vector2(60, 60);
                    // m_selectionTypes[a][b] sits at column a, row b.
                    m_selectionTypes[x][y].Position = topLeft + new Vector2(x*80, y*80);
                }
            }
            // Starts at 1 even though the highlight begins on the sliders, so Surface is 1 until
            // a grid cell is chosen.
            m_iSelectedIcon = 1;
       
        }

        public bool IsDone
        {
            get;
            set;
        }

        public Color Material
        {
            get { return m_activeColor.Color; }
        }

        public int Surface
        {
            get { return m_iSelectedIcon; }
        }

        /// <summary>
        /// Builds a new Color that replaces only red and keeps green and blue from the swatch. The
        /// byte cast truncates, so 127.9 becomes 127.
        /// </summary>
        public void ChangeRed(float newVal)
        {
            m_activeColor.Color = new Color((byte)newVal, m_activeColor.Color.G, m_activeColor.Color.B);
        }
        public void ChangeGreen(float newVal)
        {
            m_activeColor.Color = new Color(m_activeColor.Color.R, (byte)newVal, m_activeColor.Color.B);
        }

        public void ChangeBlue(float newVal)
        {
            m_activeColor.Color = new Color(m_activeColor.Color.R, m_activeColor.Color.G, (byte)newVal);
        }

        public void Draw(TimeTracker gameTime)
        {
            for (int i = 0; i < m_sliders.Count; i++)
            {
                // Rows are 40 units apart starting at y = -200, the same spots HandleInput uses
                // for the selector on slider rows.
                m_sliders[i].Draw(gameTime, new Vector2(-200, -200 + 40 * i));
            }
            m_selector.Draw(gameTime);
            m_activeColor.Draw(gameTime);
            m_selectedMaterial.Draw(gameTime);
            for (int x = 0; x < m_selectionTypes.Count; x++)
            {
                for (int y = 0; y < m_selectionTypes[x].Count; y++)
                {
                    m_selectionTypes[x][y].Draw(gameTime);
                }
            }
        }

        public void Update(TimeTracker gameTime)
        {
            
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // Activate counts only on a grid row. Subtracting the slider count turns the cursor
            // row into a grid row index.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex) && m_iYSel>=m_sliders.Count)
            {

                m_selectedMaterial.Position = m_selectionTypes[m_iXSel][m_iYSel-m_sliders.Count].Position;
                // Example: column 2 at m_iYSel 4 is grid row 1, so the result is 2 + 4 * 1 = 6.
                m_iSelectedIcon = (m_iXSel + m_selectionTypes.Count * (m_iYSel - m_sliders.Count));

            }
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                IsDone = true;
            }
            // The selector is placed before this call's movement is applied, so it shows where the
            // cursor was after the previous call.
            if (m_iYSel < m_sliders.Count)
            {
                m_selector.Position = new Vector2(-200, -200 + m_iYSel * 40);
            }
            else
            {
                m_selector.Position = m_selectionTypes[m_iXSel][m_iYSel - m_sliders.Count].Position;
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_iYSel++;
                // Moving down past the last grid row wraps back to the first slider and resets the
                // column.
                if (m_iYSel >= m_sliders.Count + m_selectionTypes[0].Count)
                {
                    m_iYSel = 0;
                    m_iXSel = 0;
                }
                // Entering the first grid row from the sliders starts at column 0.
                if (m_iYSel == m_sliders.Count)
                    m_iXSel = 0;
            }

            if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iYSel--;
                if (m_iYSel < 0)
                {
                    // Moving up from the first slider wraps to the last grid row at column 0.
                    m_iYSel = m_sliders.Count + m_selectionTypes[0].Count - 1;
                    m_iXSel = 0;
                }
            }

            // Left and right change the column only on grid rows and wrap at both ends.
            if (m_iYSel >= m_sliders.Count)
            {
                if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex))
                {
                    m_iXSel--;
                    if (m_iXSel < 0)
                    {
                        m_iXSel = m_selectionTypes[0].Count - 1;
                    }
                }
                if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex))
                {
                    m_iXSel++;
                    if (m_iXSel >= m_selectionTypes[0].Count)
                    {
                        m_iXSel = 0;
                    }
                }
            }
            // This runs after navigation, so a slider gets input in the same call in which the
            // cursor reaches it.
            if (m_iYSel < m_sliders.Count)
            {
                m_sliders[m_iYSel].HandleInput(gameTime);
            }
        }
    }
}
