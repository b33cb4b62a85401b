/*
 * Looks up controller button icons as sprites cut from one horizontal strip texture, which comes
 * in a small 30-pixel and a large 46-pixel version. The public GetButton and GetButtonBig only
 * choose the size and pass it to the private switch. That switch turns a button kind into a slot
 * on the strip, and GetStripIcon turns the slot into a source rectangle.
 */
using Microsoft.Xna.Framework;
using Renderer;

namespace PixelAnimator3d
{
	public class ButtonManager
	{
		public static SpriteInstance GetButton(BUTTON_TYPES t)
		{
			return GetButton(t,false);
		}

		private static SpriteInstance GetStripIcon(int i,bool isBig)
		{
			// Each small icon takes a 31-pixel column, which is a 30-pixel image plus a 1-pixel
			// border; slot 3 gives x = 94. The large strip uses a 47-pixel column, so slot 3 gives
			// x = 142.
			Rectangle r=new Rectangle(i*31+1,1,30,30);
			string loc="images/BP3_SSTRIP_32";

			if(isBig)
			{
				r=new Rectangle(i*47+1,1,46,46);
				loc="images/BP3_SSTRIP_48";
			}

			SpriteInstance spr=TextureContainer.GetSprite(loc,r,Vector2.Zero,1000);
			spr.FlatColor=true;
			return spr;
		}

		private static SpriteInstance GetButton(BUTTON_TYPES t,bool isBig)
		{
			// The slots do not follow the order of the enum. For example, RS uses slot 4 and LS
			// uses slot 5.
			switch (t)
			{
				case BUTTON_TYPES.A: return GetStripIcon(0,isBig);
				case BUTTON_TYPES.B: return GetStripIcon(1,isBig);
				case BUTTON_TYPES.X: return GetStripIcon(2,isBig);
				case BUTTON_TYPES.Y: return GetStripIcon(3,isBig);
				case BUTTON_TYPES.LS: return GetStripIcon(5,isBig);
				case BUTTON_TYPES.RS: return GetStripIcon(4,isBig);
				case BUTTON_TYPES.DPAD_LR: return GetStripIcon(13,isBig);
				case BUTTON_TYPES.DPAD_UD: return GetStripIcon(14,isBig);
				case BUTTON_TYPES.RB: return GetStripIcon(7,isBig);
				case BUTTON_TYPES.LB: return GetStripIcon(8,isBig);
				case BUTTON_TYPES.RT: return GetStripIcon(9,isBig);
				case BUTTON_TYPES.LT: return GetStripIcon(10,isBig);
				case BUTTON_TYPES.BACK: return GetStripIcon(11,isBig);
				case BUTTON_TYPES.START: return GetStripIcon(12,isBig);

				// Any button kind not listed returns null, so callers must handle a missing icon.
				default: return null;
			}
		}

		public static SpriteInstance GetButtonBig(BUTTON_TYPES t)
		{
			return GetButton(t,true);
		}
	}
}
