/*
 * Colour selection widget. The left stick moves a cursor over a palette image, and the triggers
 * scale brightness. A confirms and B cancels, and both callbacks receive the current colour with
 * brightness applied. The palette's pixels are copied once from its texture into m_colors. The
 * cursor position is then mapped back to a pixel index in that array on every change.
 */
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WorldBuilder {
    public class ColorPicker {
        public delegate void ColorAction(Color c);

        private SpriteInstance m_colorPicker;
        private SpriteInstance m_colorCursor;

        //contains the current color, with darkness factored in
        private SpriteInstance m_activeColor;
        //this is just behind the m_activeColor, and is used to draw the boarder
        private SpriteInstance m_activeColorBg;
        //this is the color without the darkness factored in
        private Color[] m_colors;

        /// <summary>
        /// Brightness multiplier in [0,1], applied both to the palette tint and to the picked
        /// colour.
        /// </summary>
        private float darkPow;

        private int m_iIndex;
        private string m_brightness;

        private SpriteInstance m_spr1;
	    private SpriteInstance m_spr2;
        private SpriteInstance m_bg;
        private SpriteInstance m_bg2;

        private ColorAction m_action;
        private ColorAction m_cancelAction;

        private string m_title;

        public ColorPicker(string title, ColorAction action, ColorAction cancelAction) {
            m_title = title;
            m_cancelAction = cancelAction;
            m_action = action;
            m_brightness = "Brightness";
            // Trigger button icons placed 120 to either side of the camera, 100 down. Their
            // midpoint anchors both background strips and both labels.
            m_spr1 = PixelAnimator3d.ButtonManager.GetButtonBig(PixelAnimator3d.BUTTON_TYPES.LT);
            m_spr2 = PixelAnimator3d.ButtonManager.GetButtonBig(PixelAnimator3d.BUTTON_TYPES.RT);
            m_spr1.Position = SceneRenderer.GetCameraPosition() + new Vector2(-120, 100);
            m_spr2.Position = SceneRenderer.GetCameraPosition() + new Vector2(120, 100);

            m_bg = TextureContainer.GetSprite("images/menuBg", (m_spr1.Position + m_spr2.Position) / 2, 900);
            m_bg2 = TextureContainer.GetSprite("images/menuBg", (m_spr1.Position + m_spr2.Position) / 2 - new Vector2(0, 200), 900);
            
            m_bg.SurfaceScale = new Vector2(400, 50);
            m_bg2.SurfaceScale = new Vector2(400, 50);
            
            m_bg.FlatColor = true;
            m_bg2.FlatColor = true;

            m_iIndex = 0;
            m_colorPicker = TextureContainer.GetSprite("images/colorSelector", SceneRenderer.GetCameraPosition(), 1000);
            // Array sized to the palette sprite image's width times height. The lookup indexes it
            // row-major with that width.
            m_colors = new Color[(int)(m_colorPicker.GetSpriteImage().Width*m_colorPicker.GetSpriteImage().Height)];
            m_colorPicker.GetSpriteImage().GetSpritePage().DiffuseTex.GetData(m_colors);
            // Doubles the palette's on-screen width. The lookup works in SurfaceScale units, so
            // the mapping still covers the whole image.
            m_colorPicker.WidthScale *= 2;

            // The cursor starts at the camera position, the palette's centre, so the first colour
            // comes from the centre pixel.
            m_colorCursor = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetCameraPosition(), 1001);
            m_activeColor = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 1001);
            m_activeColor.WidthScale = 100;
            m_activeColor.Position += new Vector2(-200, 0);
            m_activeColorBg = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 1000);
            m_activeColorBg.WidthScale = 120;
            m_activeColorBg.Position += new Vector2(-200, 0);
            m_activeColorBg.Color = Color.Black;

            m_colorCursor.Color = Color.Black;
            
            m_activeColorBg.FlatColor = true;
            m_colorPicker.FlatColor = true;
            m_colorCursor.FlatColor = true;
            m_activeColor.FlatColor = true;
            darkPow = 1;

            // Sets the initial active colour and palette tint. Without this, m_activeColor would
            // stay at its default colour until the stick moved.
            AdjustDarkness(1);
        }

        /// <summary>
        /// Tints the palette by pow and recomputes the picked colour. The column is the image width
        /// times the cursor's fraction across the palette. The row is the truncated image height
        /// times the fraction down. The index is column plus width times row. For example, a 64x32
        /// image shown 256x64 with the cursor 96 across and 16 down gives column 24, row 8 and
        /// index 536.
        /// </summary>
        public void AdjustDarkness(float pow) {
            m_colorPicker.Color = new Color(Color.White.ToVector3()*pow);
            m_activeColor.Color = new Color(pow*m_colors[(int)(m_colorPicker.GetSpriteImage().Width * ((m_colorCursor.Position.X - (m_colorPicker.Position.X - m_colorPicker.SurfaceScale.X / 2)) / m_colorPicker.SurfaceScale.X) + m_colorPicker.GetSpriteImage().Width * (int)(m_colorPicker.GetSpriteImage().Height * (m_colorCursor.Position.Y - (m_colorPicker.Position.Y - m_colorPicker.SurfaceScale.Y / 2)) / m_colorPicker.SurfaceScale.Y))].ToVector3());
            darkPow = pow;
        }

        public void Draw(TimeTracker gameTime) {
            m_bg.Draw(gameTime);
            m_bg2.Draw(gameTime);
            m_colorPicker.Draw(gameTime);
            m_colorCursor.Draw(gameTime);
            m_activeColor.Draw(gameTime);
            m_activeColorBg.Draw(gameTime);
            m_spr1.Draw(gameTime);
            m_spr2.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.Bold, m_title, (m_spr1.Position + m_spr2.Position) / 2 + new Vector2(0, -200), Color.Black, 1000);
            SceneRenderer.DrawStringCentered(fonts.Bold, m_brightness, (m_spr1.Position + m_spr2.Position) / 2, Color.Black, 1000);
        }

        public void HandleInput(TimeTracker gameTime) {
            // A dead zone of 0.3 on stick length stops small drift from moving the cursor.
            if (ControlManager.LeftStick(ControlManager.ActiveMenuIndex).Length() > 0.3f) {
                var velocity = ControlManager.LeftStick(ControlManager.ActiveMenuIndex);
                velocity.Y = -velocity.Y;
                // The stick's Y is inverted, and speed is 100 units per second. For example, a
                // stick at (0.5,0.5) over a 1/60 s frame moves the cursor about (0.83,-0.83).
                velocity *= 100;
                m_colorCursor.Position += velocity * gameTime.FractionOfSecond;
                // These clamps keep the cursor at least 1 unit inside every palette edge. Both
                // fractions in the lookup then stay below 1, so the column stays below the width
                // and the row below the height.
                if (m_colorCursor.Position.X >= m_colorPicker.Position.X + m_colorPicker.SurfaceScale.X / 2 - 1) {
                    m_colorCursor.Position = new Vector2(m_colorPicker.Position.X + m_colorPicker.SurfaceScale.X / 2 - 1, m_colorCursor.Position.Y);
                }
                if (m_colorCursor.Position.X < m_colorPicker.Position.X  - m_colorPicker.SurfaceScale.X / 2 + 1) {
                    m_colorCursor.Position = new Vector2(m_colorPicker.Position.X - m_colorPicker.SurfaceScale.X / 2 + 1, m_colorCursor.Position.Y);
                }
                if (m_colorCursor.Position.Y >= m_colorPicker.Position.Y + m_colorPicker.SurfaceScale.Y / 2 - 1) {
                    m_colorCursor.Position = new Vector2(m_colorCursor.Position.X, m_colorPicker.Position.Y + m_colorPicker.SurfaceScale.Y / 2 - 1);
                }
                if (m_colorCursor.Position.Y < m_colorPicker.Position.Y - m_colorPicker.SurfaceScale.Y / 2 + 1) {
                    m_colorCursor.Position = new Vector2(m_colorCursor.Position.X, m_colorPicker.Position.Y - m_colorPicker.SurfaceScale.Y / 2 + 1);
                }

                // Recomputed only when the cursor moved. Otherwise the colour changes only through
                // AdjustDarkness.
                m_activeColor.Color = new Color(darkPow*m_colors[(int)(m_colorPicker.GetSpriteImage().Width * ((m_colorCursor.Position.X - (m_colorPicker.Position.X - m_colorPicker.SurfaceScale.X / 2)) / m_colorPicker.SurfaceScale.X) + m_colorPicker.GetSpriteImage().Width * (int)(m_colorPicker.GetSpriteImage().Height * (m_colorCursor.Position.Y - (m_colorPicker.Position.Y - m_colorPicker.SurfaceScale.Y / 2)) / m_colorPicker.SurfaceScale.Y))].ToVector3());
            }
            
            //adjust brightness
            if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.LeftTrigger)) {
                // Brightness changes by 0.5 per second, clamped to [0,1], so the full range takes
                // 2 seconds. The left trigger wins if both are held.
                var pow = System.Math.Max(0, darkPow - gameTime.FractionOfSecond * 0.5f);
                AdjustDarkness(pow);
            } else if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger)) {
                var pow = System.Math.Min(1, darkPow + gameTime.FractionOfSecond * 0.5f);
                AdjustDarkness(pow);
            }

            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.A)) {
                // Passes the displayed colour, which already includes darkness.
                m_action(m_activeColor.Color);
            } else if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B)) {
                m_cancelAction(m_activeColor.Color);
            }
        }

        public void Update(TimeTracker gameTime) {
        }

    }
}
