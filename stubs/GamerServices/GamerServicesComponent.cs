// Stands in for XNA 4.0's GamerServicesComponent (Xbox sign-in/Guide services), which MonoGame lacks:
// it feeds the game window's typed characters to the Guide keyboard and draws that keyboard on top.
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Lets the Guide reach the game window: keyboard text input and drawing over the game.
    /// </summary>
    public class GamerServicesComponent : DrawableGameComponent
    {
        private SpriteBatch m_spriteBatch;
        private Texture2D m_white;

        /// <summary>
        /// Hooks the window's text input; draws after everything else.
        /// </summary>
        public GamerServicesComponent(Game game) : base(game)
        {
            DrawOrder = int.MaxValue;
            game.Window.TextInput += OnTextInput;
        }

        private SpriteFont Font
        {
            get { return Game.Content.Load<SpriteFont>("fonts/Normal"); }
        }

        private void OnTextInput(object sender, TextInputEventArgs e)
        {
            // Only characters the font can draw are typed.
            if (Guide.IsVisible && (char.IsControl(e.Character) || Font.Characters.Contains(e.Character)))
            {
                Guide.TypeCharacter(e.Character);
            }
        }

        /// <summary>
        /// Creates the batch and the white texture behind the keyboard.
        /// </summary>
        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_white = new Texture2D(GraphicsDevice, 1, 1);
            m_white.SetData(new[] { Color.White });
        }

        /// <summary>
        /// Delivers a completed keyboard's result to its callback on the game's thread, once Enter
        /// or Escape is released so the game does not take that key as its own press.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyUp(Keys.Enter) && keys.IsKeyUp(Keys.Escape))
            {
                Guide.Update();
            }
        }

        /// <summary>
        /// Draws the open keyboard: title, description and the text so far, centred on a dark panel.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            KeyboardInput input = Guide.Keyboard;
            if (input == null || input.IsCompleted)
            {
                return;
            }
            string text = input.Title + "\n" + input.Description + "\n\n" + input.Text + "_";
            Vector2 size = Font.MeasureString(text);
            Viewport view = GraphicsDevice.Viewport;
            Vector2 pos = new Vector2((int)(view.Width - size.X) / 2, (int)(view.Height - size.Y) / 2);
            m_spriteBatch.Begin();
            m_spriteBatch.Draw(m_white, new Rectangle((int)pos.X - 24, (int)pos.Y - 24, (int)size.X + 48, (int)size.Y + 48), Color.Black);
            m_spriteBatch.DrawString(Font, text, pos, Color.White);
            m_spriteBatch.End();
        }
    }
}
