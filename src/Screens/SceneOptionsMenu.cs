/*
 * Runs the scene editor's options submenu as a vertical list of text items, each with its own help
 * lines. Up and down move one selection index that wraps at both ends, activate runs the selected
 * item's delegate, and holding left or right changes the scene length when that item is selected.
 * Most delegates change a static lighting or colour value, then rewrite the label of the selected
 * item in place. While m_colorPicker is set, Draw, HandleInput and Update all go to the picker
 * instead of the list. Unpause rounds the scene length and hands control back to the pause menu
 * through ClearSubMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework.Input;
using WorldBuilder;

namespace Screens
{
    /// <summary>
    /// Submenu of the scene editor's pause menu. m_menuItems and m_toolDescriptions are parallel
    /// lists; index i in one must match index i in the other.
    /// </summary>
    public class SceneOptionsMenu
    {
        /// <summary>
        /// Draw order is cursor order. Handlers find their own item through m_iSelected when they
        /// relabel it.
        /// </summary>
        List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Indexes both m_menuItems and m_toolDescriptions. The up and down wrapping keeps it
        /// between 0 and Count-1.
        /// </summary>
        int m_iSelected;
        /// <summary>
        /// The scene being edited. EndTime, CurMusic, RenderStyle and TimeLine.CurTime are read and
        /// written through it.
        /// </summary>
        SceneEditor m_screen;
        /// <summary>
        /// The owning pause menu. Its ClearSubMenu is the only way this menu closes itself.
        /// </summary>
        SceneBuildPauseMenu m_pausemenu;

        /// <summary>
        /// Backdrop behind the item list, a 400 by 400 flat square lifted 40 units.
        /// </summary>
        SpriteInstance m_bg;
        /// <summary>
        /// Null whenever no colour picker is open. The constructor and CancelColorPick both set it
        /// back to null.
        /// </summary>
        ColorPicker m_colorPicker;

        /// <summary>
        /// A wide, short backdrop at y 220 for the description band drawn below the list.
        /// </summary>
        SpriteInstance m_bg2;
        List<List<string>> m_toolDescriptions;

        public SceneOptionsMenu(SceneEditor screen,SceneBuildPauseMenu pausemenu)
        {
            m_screen = screen;
            m_pausemenu = pausemenu;
            m_bg = TextureContainer.GetSprite("images/menuBg", new Microsoft.Xna.Framework.Vector2(), 1000);
            m_bg.SurfaceScale = new Microsoft.Xna.Framework.Vector2(400, 400);
            m_bg.FlatColor = true;
            m_bg.Position = new Microsoft.Xna.Framework.Vector2(0, -40);
            
            
            m_bg2 = TextureContainer.GetSprite("images/menuBg", new Microsoft.Xna.Framework.Vector2(), 1000);
            m_bg2.SurfaceScale = new Microsoft.Xna.Framework.Vector2(700, 120);
            m_bg2.FlatColor = true;
            m_bg2.Position = new Microsoft.Xna.Framework.Vector2(0, 220);
            
            m_menuItems = new List<BasicTextMenuItem>();
            m_toolDescriptions = new List<List<string>>();
            // EndTime is in milliseconds, and integer division shows whole seconds.
            m_menuItems.Add(new BasicTextMenuItem("Scene Length: " + m_screen.EndTime / 1000+" sec", new MenuAction(ChangeSceneLen)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Sets how long this scene plays.");
            m_toolDescriptions.Last().Add("Move left/right to change.");  

                

           

            m_menuItems.Add(new BasicTextMenuItem("Sky Color", new MenuAction(ChangeSkyColor)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Change the color of the background");


            // Stays "None" when CurMusic is negative, so no list lookup is attempted.
            string musicName = "None";
            // A negative CurMusic means no music is selected.
            if (screen.CurMusic >= 0)
            {
                // CurMusic is used directly as an index, so it must lie inside MusicDisplayList.
                musicName = MusicSelector.MusicDisplayList[screen.CurMusic];

            }
            m_menuItems.Add(new BasicTextMenuItem("Music: " + musicName, new MenuAction(SelectMusic)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Sets the music that is played");
            m_toolDescriptions.Last().Add("when the video plays.");
            // The label shows the current RenderStyle value. ChangeRenderStyle rewrites it after
            // each step.
            m_menuItems.Add(new BasicTextMenuItem("Render Style: " + m_screen.RenderStyle, new MenuAction(ChangeRenderStyle)));
            m_toolDescriptions.Add(new List<string>());

            m_toolDescriptions.Last().Add("Changes the style that pixel blocks");
            m_toolDescriptions.Last().Add("are rendered in.");

            
            
            m_menuItems.Add(new BasicTextMenuItem("Ambient Color", new MenuAction(ChangeAmbientColor)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Sets the tint of unlit");
            m_toolDescriptions.Last().Add("models in the scene.");
            
            m_menuItems.Add(new BasicTextMenuItem("Light Color", new MenuAction(ChangeLightColor)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Sets the color of the");
            m_toolDescriptions.Last().Add("lighting in the scene.");


            // These three values are static on GeometricPrimitive, so the labels show whatever
            // value is current when the menu is built.
            m_menuItems.Add(new BasicTextMenuItem("Light Strength: " + Primitives3D.GeometricPrimitive.DiffusePower,
                                                  new MenuAction(ChangeDiffusePow)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("How bright the lights are.");

            m_menuItems.Add(new BasicTextMenuItem("Shine Intensity: " + Primitives3D.GeometricPrimitive.SpecularIntensity,
                                                  new MenuAction(ChangeSpecInt)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("How reflective models are");
            m_toolDescriptions.Last().Add("in the scene.");

			m_menuItems.Add(new BasicTextMenuItem("Shine Focus: " + Primitives3D.GeometricPrimitive.SpecularPow,
                                                  new MenuAction(ChangeSpecPow)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Sets how small the focal point");
            m_toolDescriptions.Last().Add("of reflections are.");
            
            // Return is last, so pressing up from the first item wraps straight to it.
            m_menuItems.Add(new BasicTextMenuItem("Return", new MenuAction(Unpause)));
            m_toolDescriptions.Add(new List<string>());
            m_toolDescriptions.Last().Add("Return to previous menu");
            m_iSelected = 0;
            // Only the selected item is ever activated; the up and down handlers below keep this
            // true.
            m_menuItems[0].IsActivated = true;

            // No picker is open at first, so the list receives input.
            m_colorPicker = null;
        }

        /// <summary>
        /// Intentionally empty. It serves as the action identity for the scene-length item, which
        /// is adjusted by holding left or right in HandleInput.
        /// </summary>
        private void ChangeSceneLen()
        { 
        }


        /// <summary>
        /// Cycles from 0 to 10, then wraps back to 0.
        /// </summary>
        private void ChangeSpecInt()
        {
            // For example, 10 becomes 11 and then resets to 0.
            Primitives3D.GeometricPrimitive.SpecularIntensity++;
            if (Primitives3D.GeometricPrimitive.SpecularIntensity > 10)
            {
				Primitives3D.GeometricPrimitive.SpecularIntensity = 0;
            }
            // Relabelling through m_iSelected works because only the selected item's action can be
            // invoked.
            m_menuItems[m_iSelected].Text = "Shine Intensity: " + Primitives3D.GeometricPrimitive.SpecularIntensity;
        }

		/// <summary>
		/// Steps by 2 below 5, by 5 below 20, and by 10 otherwise, wrapping to 1 past 40. From 1
		/// the values run 3, 5, 10, 15, 20, 30, 40, then back to 1.
		/// </summary>
		private void ChangeSpecPow()
        {
			if (Primitives3D.GeometricPrimitive.SpecularPow < 5)
            {
				Primitives3D.GeometricPrimitive.SpecularPow += 2;
            }
            else if (Primitives3D.GeometricPrimitive.SpecularPow < 20)
            {
				Primitives3D.GeometricPrimitive.SpecularPow += 5;
            }
            else
            {
				Primitives3D.GeometricPrimitive.SpecularPow += 10;
            }
			// Because the wrap value is 1, Shine Focus never returns to 0 once cycled.
			if (Primitives3D.GeometricPrimitive.SpecularPow > 40)
            {
				Primitives3D.GeometricPrimitive.SpecularPow = 1;
            }
			m_menuItems[m_iSelected].Text = "Shine Focus: " + Primitives3D.GeometricPrimitive.SpecularPow;
        }

		/// <summary>
		/// Cycles from 0 to 10, then wraps back to 0.
		/// </summary>
		private void ChangeDiffusePow()
        {
			Primitives3D.GeometricPrimitive.DiffusePower++;
			if (Primitives3D.GeometricPrimitive.DiffusePower > 10)
            {
				Primitives3D.GeometricPrimitive.DiffusePower = 0;
            }
			// The label text must match the prefix set in the constructor, or the item name
			// changes after the first press.
			m_menuItems[m_iSelected].Text = "Light Strength: " + Primitives3D.GeometricPrimitive.DiffusePower;
        }

        /// <summary>
        /// Cancelling closes the picker; the colour it passes is ignored.
        /// </summary>
        private void CancelColorPick(Microsoft.Xna.Framework.Color c)
        {
            // Clearing the field hands Draw, HandleInput and Update back to the list on their next
            // call.
            m_colorPicker = null;
        }
        private void Unpause()
        {
            // Rounds the scene length down to whole seconds on exit. For example, 23750 ms becomes
            // 23000 ms.
            this.m_screen.EndTime = (this.m_screen.EndTime / 1000) * 1000;
            // Runs after the rounding above, so the pause menu sees a whole-second length.
            m_pausemenu.ClearSubMenu();
        }

        private void SetSkyColor(Microsoft.Xna.Framework.Color c)
        {
            
            // SkyColor is static on SceneEditor, so it is set on the class rather than through
            // m_screen.
            SceneEditor.SkyColor = c;
        }

        private void SetAmbientColor(Microsoft.Xna.Framework.Color c)
        {
			SceneEditor.AmbientColor = c;
        }

		private void SetLightColor(Microsoft.Xna.Framework.Color c)
        {
            SceneEditor.LightColor = c;
        }

        private void ChangeSkyColor()
        {

            // While a picker exists, it takes over Draw, HandleInput and Update until a callback
            // clears it.
            m_colorPicker = new ColorPicker("Set Sky Color", new ColorPicker.ColorAction(SetSkyColor), new ColorPicker.ColorAction(CancelColorPick));

           

        }

        private void ChangeRenderStyle()
        {
            // Each activation adds one. The new value appears in the label below.
            m_screen.RenderStyle += 1;
            m_menuItems[m_iSelected].Text = "Render Style: " + m_screen.RenderStyle;
        }
        
        private void ChangeAmbientColor()
        {
            // Same flow as the sky picker. Confirming writes SceneEditor.AmbientColor through
            // SetAmbientColor.
            m_colorPicker = new ColorPicker("Set Ambient Color", new ColorPicker.ColorAction(SetAmbientColor), new ColorPicker.ColorAction(CancelColorPick));
        }
        
        private void ChangeLightColor()
        {
            m_colorPicker = new ColorPicker("Set Lighting Color", new ColorPicker.ColorAction(SetLightColor), new ColorPicker.ColorAction(CancelColorPick));
        }
        
        public void Draw(Renderer.TimeTracker gameTime)
        {
            if (m_colorPicker == null)
            {
                m_bg.Draw(gameTime);
                // The list follows the camera, starting 200 units above its position.
                Microsoft.Xna.Framework.Vector2 location = SceneRenderer.GetCameraPosition() - new Microsoft.Xna.Framework.Vector2(0, 200);
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Draw(gameTime, location);
                    // Each item moves the next one down by its own height. For example, heights of
                    // 40 place the second item at camera minus 160.
                    location = location + new Microsoft.Xna.Framework.Vector2(0, m_menuItems[i].Size.Y);
                }
                // Drawn after the items and before the help text, so the text sits on top of it.
                m_bg2.Draw(gameTime);
                // Shows the description lines for the selected item, which relies on the two lists
                // staying parallel.
                for (int i=0;i<m_toolDescriptions[m_iSelected].Count;i++)
                {
                    // Help lines sit at fixed positions (0, 190), (0, 240) and so on. They are not
                    // offset by the camera the way the list is.
                    SceneRenderer.DrawStringCentered(Renderer.fonts.PericlesMedium14, m_toolDescriptions[m_iSelected][i],
                        new Microsoft.Xna.Framework.Vector2(0, 190 + i * 50), Microsoft.Xna.Framework.Color.Black, 1000);
                }
            }
            else
            {
                m_colorPicker.Draw(gameTime);
                
            }
        }

        public void HandleInput(Renderer.TimeTracker gameTime)
        {
            if (m_colorPicker == null)
            {

                // Start, B or Back each close the menu. The early return skips all other input
                // this frame.
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) ||
                    ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) ||
                    ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
                {
                    Unpause();
                    return;
                }
                if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
                {
                    // The old item is deactivated before the index moves, so that exactly one item
                    // stays activated.
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected++; if (m_iSelected >= m_menuItems.Count)
                    {
                        m_iSelected = 0;
                    }
                    m_menuItems[m_iSelected].IsActivated = true;
                    return;
                }
                if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
                {
                    m_menuItems[m_iSelected].IsActivated = false;
                    m_iSelected--; if (m_iSelected < 0)
                    {
                        m_iSelected = m_menuItems.Count - 1;
                    }
                    m_menuItems[m_iSelected].IsActivated = true;
                    return;
                }
                if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
                {
                    // Returning here means an activation press never also adjusts the scene length
                    // in the same frame.
                    m_menuItems[m_iSelected].ActivationAction.Invoke();
                    return;
                }

                // Delegates compare equal when they share the same target and method, so this
                // matches the scene-length item without holding a reference to it.
                if (m_menuItems[m_iSelected].ActivationAction == new MenuAction( ChangeSceneLen))
                {


                    // Stick deflection above 0.3 acts as a dead zone. The rate scales with
                    // deflection: at full tilt the length changes by 20 seconds per second.
                    if (ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex)>.3f)
                    {
                        // For example, with FractionOfSecond 0.016 and full deflection 1.0, this
                        // gives 20000 × 0.016 × 1.0 = 320 ms. The int cast truncates it.
                        m_screen.EndTime -= (int)(20000f * gameTime.FractionOfSecond * ControlManager.HoldingLeft(ControlManager.ActiveMenuIndex));
                        // The scene length is clamped to 20 to 600 seconds, and the timeline
                        // cursor is pulled back if it now lies past the end.
                        if (m_screen.EndTime <20000)
                        {
                            m_screen.EndTime = 20000;
                        }
                        // This check appears only in the shrinking branch, since only a shorter
                        // scene can leave the cursor past the end.
                        if (m_screen.TimeLine.CurTime > m_screen.EndTime)
                        {
                            m_screen.TimeLine.CurTime = m_screen.EndTime;
                        }

                        // The label drops the fraction, but EndTime keeps milliseconds until
                        // Unpause rounds it.
                        m_menuItems[m_iSelected].Text = "Scene Length: " + m_screen.EndTime / 1000 + " sec";
                        return;
                    }
                    if (ControlManager.HoldingRight(ControlManager.ActiveMenuIndex)>.3f)
                    {
                        m_screen.EndTime += (int)(20000f * gameTime.FractionOfSecond * ControlManager.HoldingRight(ControlManager.ActiveMenuIndex));
                        // 600000 ms is the 600-second ceiling.
                        if (m_screen.EndTime > 600000)
                        {
                            m_screen.EndTime = 600000;
                        }
                        m_menuItems[m_iSelected].Text = "Scene Length: " + m_screen.EndTime / 1000 + " sec";
                        return;
                    }

                }

            }
            else
            {
                // The picker's own callbacks decide when control returns to the list.
                m_colorPicker.HandleInput(gameTime);
            }
        }

        public void Update(Renderer.TimeTracker gameTime)
        {
            if (m_colorPicker == null)
            {
                // Items update every frame while no picker is open, including items that are not
                // selected.
                for (int i = 0; i < m_menuItems.Count; i++)
                {
                    m_menuItems[i].Update(gameTime);
                }
            }
            else
            {
                m_colorPicker.Update(gameTime);
            }

        }


        public void SelectMusic()
        {
            // The selector is given this menu so it can call SetMusic back. No reference to it is
            // kept here.
            new MusicSelector(new BackdropCubes(SceneRenderer.GetGraphicsDevice()), this);
        }

        /// <summary>
        /// Called by the music selector. It relabels the selected item, so this assumes the music
        /// item is still selected.
        /// </summary>
        public void SetMusic(int musicInd, string text)
        {
            // Only the index is stored on the scene. A menu rebuilt later derives its label from
            // MusicDisplayList.
            m_screen.CurMusic = musicInd;
            m_menuItems[m_iSelected].Text = "Music: " + text;
        }

    }
}
