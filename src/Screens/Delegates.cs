/*
 * Callback type for a menu action that takes no arguments and returns nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Microsoft.Xna.Framework.Content;

namespace Screens
{
    public delegate void MenuAction();
}
