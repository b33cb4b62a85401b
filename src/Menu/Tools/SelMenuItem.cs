/*
 * Builds a controller-driven menu out of nested items that coordinate through three flags rather
 * than by calling each other. A container passes HandleInput to its focused child and marks that
 * child IsInside. It then reads back the child's MoveUp, MoveDown and IsInside to decide whether
 * focus shifts. When focus runs past its first or last child, the container raises its own MoveUp
 * or MoveDown, so containers can nest inside containers. Buttons, multi-choice lists and sliders
 * report user changes through their delegates. Draw stacks items downward from a top-left
 * position, advancing by each item's Height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Input;

namespace Menu.Tools
{
    /// <summary>
    /// An item sets MoveUp or MoveDown when the user tries to leave it past an edge, and the parent
    /// container clears the flag after moving focus; IsInside marks the item that currently has
    /// focus and receives input.
    /// </summary>
    public abstract class SelMenuItem
    {
        public abstract void HandleInput(TimeTracker gameTime);
        public abstract void Draw(TimeTracker gameTime, Vector2 pos);

        /// <summary>
        /// Vertical space the parent reserves for this item when stacking items in Draw.
        /// </summary>
        public float Height
        {
            get;
            set;
        }

        public bool MoveUp
        {
            get;
            set;
        }
        public bool MoveDown
        {
            get;
            set;
        }
        public bool IsInside
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds child items and one focused index. Height becomes the sum of the children's heights
    /// only when Draw runs; AddItem leaves it unchanged.
    /// </summary>
    public class SelItemContainer : SelMenuItem
    {
        private List<SelMenuItem> m_HeldItems;
        /// <summary>
        /// Index of the focused child, kept between 0 and Count-1 by the moves in HandleInput and
        /// by RemoveItem.
        /// </summary>
        int m_iInnerIndex;

        public SelItemContainer()
        {
            m_HeldItems = new List<SelMenuItem>();

            m_iInnerIndex = 0;
            Height = 20;
        }

        public void AddItem(SelMenuItem m)
        {
            m_HeldItems.Add(m);
        }

        public List<SelMenuItem> MenuItems
        {
            get
            {
                return m_HeldItems;
            }
        }

        /// <summary>
        /// Subtracts the removed child's height before RemoveAt, while that child can still be
        /// read. If focus is now at or past the new end, it moves to the last child: with 3 items
        /// and focus 2, removing index 2 leaves 2 items and focus 1.
        /// </summary>
        public void RemoveItem(int index)
        {
            Height -= m_HeldItems[index].Height;
            m_HeldItems.RemoveAt(index);
            if (m_iInnerIndex >= m_HeldItems.Count && m_iInnerIndex > 0)
            {
                m_iInnerIndex = m_HeldItems.Count - 1;
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            if (IsInside)
            {
                // Needs at least one child, because the focused child is indexed directly. The
                // child is re-marked as focused every frame because moving focus below clears
                // IsInside on the child being left.
                m_HeldItems[m_iInnerIndex].IsInside = true;
                m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
                // Focus shifts only after the child has left or raised a move flag, so a
                // MultiSelection can use up and down for its own rows until it reaches an edge.
                if (!m_HeldItems[m_iInnerIndex].IsInside || m_HeldItems[m_iInnerIndex].MoveDown || m_HeldItems[m_iInnerIndex].MoveUp)
                {
                    // Clears the child's flags and focus before advancing, so the child starts
                    // clean when revisited. Past the last child, focus stays on the last one and
                    // this container raises MoveDown for its own parent.
                    if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex) || m_HeldItems[m_iInnerIndex].MoveDown)
                    {
                        m_HeldItems[m_iInnerIndex].MoveDown = false;
                        m_HeldItems[m_iInnerIndex].IsInside = false;
                        ++m_iInnerIndex;
                        if (m_iInnerIndex >= m_HeldItems.Count)
                        {
                            m_iInnerIndex = m_HeldItems.Count - 1;
                            MoveDown = true;
                        }
                    }
                    else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex) || m_HeldItems[m_iInnerIndex].MoveUp)
                    {
                        // Mirrors the downward case: below index 0, focus stays on the first child
                        // and the container raises MoveUp.
                        m_HeldItems[m_iInnerIndex].MoveUp = false;
                        m_HeldItems[m_iInnerIndex].IsInside = false;
                        --m_iInnerIndex;
                        if (m_iInnerIndex < 0)
                        {
                            m_iInnerIndex = 0;
                            MoveUp = true;
                        }
                    }
                    // B leaves the container and resets focus to the first child. It is checked
                    // only inside this branch, that is, after the child has left or signalled a
                    // move.
                    if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                    {
                        m_iInnerIndex = 0;
                        IsInside = false;
                    }
                }
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                // Entering only sets IsInside, and the children get input from the next frame on.
                // With exactly one child, that child handles this frame's input at once, so a lone
                // button fires on the same press.
                IsInside = true;
                if (m_HeldItems.Count == 1)
                {
                    m_HeldItems[m_iInnerIndex].HandleInput(gameTime);
                }
            }
        }

        /// <summary>
        /// The position advances by each child's Height as read after that child's Draw, so a
        /// nested container's recomputed Height affects spacing in the same frame.
        /// </summary>
        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            float total = 0;
            for (int a = 0; a < m_HeldItems.Count; ++a)
            {
                total += m_HeldItems[a].Height;
                m_HeldItems[a].Draw(gameTime, pos);
                pos += new Vector2(0f, m_HeldItems[a].Height);
            }
            // For example, a button (30) plus a three-option MultiSelection (90) gives 120.
            Height = total;
        }
    }

    /// <summary>
    /// A text row 30 high that calls its delegate on activate and passes up and down to the parent
    /// as move flags.
    /// </summary>
    public class ButtonItem : SelMenuItem
    {
        public delegate void ButtonAction();

        private ButtonAction m_activate;
        private string m_text;
        SpriteInstance m_spr;

        public ButtonItem(string text, ButtonAction activate)
        {
            m_activate = activate;
            m_text = text;
            Height = 30;
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10f);
            m_spr.Color = Color.Black;
            m_spr.Alpha = 0.3f;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Activation and movement are checked separately, so both can happen in one frame;
            // down takes precedence over up.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_activate();
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                MoveDown = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                MoveUp = true;
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            // The highlight appears only while focused. The sprite is placed at pos plus half its
            // 200×Height size, so its top-left corner lines up with pos.
            if (IsInside)
            {
                m_spr.SurfaceScale = new Vector2(200, Height);
                m_spr.Position = pos + new Vector2(200, Height) / 2f;
                m_spr.Draw(gameTime);
            }
            SceneRenderer.DrawString(Renderer.fonts.C64Small, m_text, pos, Color.Black, 1000f);
        }
    }

    /// <summary>
    /// A list of options, 30 units per row. The cursor moves freely, while the selection changes
    /// only on activate and is passed to the delegate as an index.
    /// </summary>
    public class MultiSelection : SelMenuItem
    {
        public delegate void ChangeAction(int index);

        ChangeAction m_activate;
        List<string> m_text;
        int m_iSelected;
        SpriteInstance m_spr;
        SpriteInstance m_spr2;
        int m_iCursorPos;

        public MultiSelection(List<string> text, ChangeAction activate)
        {
            m_activate = activate;
            m_text = text;
            m_iCursorPos = 0;
            // Height follows the option count at construction, e.g. 3 options give 90.
            Height = m_text.Count * 30;
            m_iSelected = 0;
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10f);
            m_spr.Alpha = 0.5f;
            m_spr.Color = Color.Red;
            m_spr2 = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10f);
            m_spr2.Color = Color.Black;
            m_spr2.Alpha = 0.3f;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Activate copies the cursor position into the selection and reports it.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iSelected = m_iCursorPos;
                if (m_iSelected == m_text.Count)
                {
                    m_iSelected = 0;
                }
                m_activate(m_iSelected);
            }
            // The cursor stays inside the rows. Pressing past the last or first row clamps it and
            // raises MoveDown or MoveUp so the parent moves focus; with 3 options and the cursor
            // on 2, down keeps 2 and sets MoveDown. The cursor position is kept when focus leaves.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                ++m_iCursorPos;
                if (m_iCursorPos >= m_text.Count)
                {
                    m_iCursorPos = m_text.Count - 1;
                    MoveDown = true;
                }
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                --m_iCursorPos;
                if (m_iCursorPos < 0)
                {
                    m_iCursorPos = 0;
                    MoveUp = true;
                }
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            // Each row draws the black cursor bar (only while focused), then the red selection
            // bar, then the text, so a row that is both gets both layers.
            for (int a = 0; a < m_text.Count; a++)
            {
                if (IsInside && a == m_iCursorPos)
                {
                    m_spr2.SurfaceScale = new Vector2(200, 30);
                    m_spr2.Position = pos + m_spr.SurfaceScale / 2f;
                    m_spr2.Draw(gameTime);
                }
                if (a == m_iSelected)
                {
                    m_spr.SurfaceScale = new Vector2(200, 30);
                    m_spr.Position = pos + m_spr.SurfaceScale / 2f;
                    m_spr.Draw(gameTime);
                }
                SceneRenderer.DrawString(Renderer.fonts.C64Small, m_text[a], pos, Color.Black, 1000f);
                pos += new Vector2(0f, 30f);
            }
        }
    }

    /// <summary>
    /// A labelled number changed continuously by holding left or right. It is clamped to the min
    /// and max and reported through the delegate every frame it is held; the starting value is not
    /// clamped.
    /// </summary>
    public class SliderItem : SelMenuItem
    {
        public delegate void ChangeAction(float val);

        ChangeAction m_activate;
        string m_text;
        float m_fMinVal;
        float m_fMaxVal;
        float m_fChangeSpeed;
        float m_fCurPos;
        SpriteInstance m_spr;

        public SliderItem(string text, ChangeAction activate, float minVal, float maxVal, float changeSpeed, float startPos)
        {
            m_activate = activate;
            m_text = text;
            m_fMinVal = minVal;
            m_fMaxVal = maxVal;
            m_fChangeSpeed = changeSpeed;
            m_fCurPos = startPos;
            Height = 30;
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, -10f);
            m_spr.Color = Color.Black;
            m_spr.Alpha = 0.3f;
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Holds of 0.3 or less are ignored. The step scales with speed, frame time and hold
            // amount: speed 10, a 0.016 s frame and a full hold of 1.0 move the value 0.16. Left
            // wins when both are held, and the delegate still fires when the value sits at its
            // limit.
            if (ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                m_fCurPos -= m_fChangeSpeed * gameTime.FractionOfSecond * ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex);
                if (m_fCurPos < m_fMinVal)
                {
                    m_fCurPos = m_fMinVal;
                }
                m_activate(m_fCurPos);
            }
            else if (ControlManager.HoldingRight(ControlManager.ActiveMenuIndex) > 0.3f)
            {
                m_fCurPos += m_fChangeSpeed * gameTime.FractionOfSecond * ControlManager.HoldingRight(ControlManager.ActiveMenuIndex);
                if (m_fCurPos > m_fMaxVal)
                {
                    m_fCurPos = m_fMaxVal;
                }
                m_activate(m_fCurPos);
            }
            // Up and down never change the value; they only ask the parent to move focus.
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                MoveDown = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                MoveUp = true;
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            if (IsInside)
            {
                m_spr.SurfaceScale = new Vector2(200, Height);
                m_spr.Position = pos + new Vector2(200, Height) / 2f;
                m_spr.Draw(gameTime);
            }
            SceneRenderer.DrawString(Renderer.fonts.C64Small, m_text, pos, Color.Black, 1000f);
            // The value is printed 200 units right of the label, which matches the highlight bar's
            // width.
            SceneRenderer.DrawString(Renderer.fonts.C64Small, m_fCurPos.ToString(), pos + new Vector2(200f, 0f), Color.Black, 1000f);
        }
    }
}
