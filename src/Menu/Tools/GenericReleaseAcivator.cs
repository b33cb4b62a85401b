/*
 * Menu item that runs its callback on each input call in which its button is not held. It
 * therefore fires repeatedly while the button is up, not once at the moment of release.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;

namespace Menu.Tools
{
    public class GenericReleaseAcivator : MenuItem
    {
        Buttons m_button;
        PressActivator m_activator;

        public GenericReleaseAcivator(Buttons button, PressActivator activate)
        {
            m_activator = activate;
            m_button = button;
        }

        public delegate void PressActivator();

        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            if (!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, m_button))
            {
                m_activator();
            }
        }
    }
}
