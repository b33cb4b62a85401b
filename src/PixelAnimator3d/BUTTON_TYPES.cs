/*
 * Controller inputs a button icon can show. NIL is first, so it is the default value.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PixelAnimator3d
{
    public enum BUTTON_TYPES { NIL, A, B, X, Y, LT, RT, LB, RB, LS, RS, START, BACK, DPAD_LR, DPAD_UD }
}
