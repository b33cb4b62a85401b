/*
 * A menu container type that adds nothing to SelItemContainer beyond a parameterless constructor.
 */
using Microsoft.Xna.Framework;
using Renderer;
using Menu.Tools;

namespace Menu
{
    class SpinItemContainer : SelItemContainer
    {
        public SpinItemContainer()
        {
        }
    }
}
