/*
 * An end-of-scene menu with three choices: replay, return to the menu, or edit the scene. Up and
 * down move a wrapping selection, and activate runs the selected item's callback. Each callback
 * restores the backdrop state and pops this screen. It then tells the scene to replay, exit, or
 * stop auto-playing.
 */
using System.Collections.Generic;
using Renderer;
using Microsoft.Xna.Framework;

namespace Screens {
    public class SampleEndScreen : Screen {
        private List<BasicTextMenuItem> m_menuItems;
        /// <summary>
        /// Index of the highlighted item. Exactly one item has IsActivated set, and the constructor
        /// starts with item 0.
        /// </summary>
        private int m_iSelected;

        private BackdropCubes m_back;
        private SpriteInstance m_bg;

        private SceneEditor m_scene;

        public SampleEndScreen(SceneEditor scene, BackdropCubes cubes) : base(false, false, false) {
            m_scene = scene;
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000);
            m_bg.SurfaceScale = new Vector2(400, 200);
            m_bg.FlatColor = true;

            m_bg.Position = new Vector2(0, -160);

            m_back = cubes;

            m_menuItems = new List<BasicTextMenuItem>();
            m_menuItems.Add(new BasicTextMenuItem("Replay Scene", Replay));
            m_menuItems.Add(new BasicTextMenuItem("Return to Menu", ReturnMenu));
            m_menuItems.Add(new BasicTextMenuItem("Edit Scene", EditScene));

            m_iSelected = 0;

            m_menuItems[0].IsActivated = true;
        }

        public void Replay() {
            m_back.RestoreState();
            ScreenStorage.PopScreen("");
            m_scene.PlayScene();
        }

        public void ReturnMenu() {
            m_back.RestoreState();
            ScreenStorage.PopScreen("");
            m_scene.Exit();
        }

        public void EditScene() {
            m_back.RestoreState();
            ScreenStorage.PopScreen("");
            // Turning off auto-play leaves the scene open for editing instead of replaying or
            // exiting it.
            m_scene.IsAutoPlayed = false;
        }

        public override void Draw(TimeTracker gameTime) {
            m_bg.Draw(gameTime);
            m_back.Draw(gameTime);
            // Items stack downward from 200 above the camera position, each advanced by its own
            // height.
            var pos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200);
            for (int i = 0; i < m_menuItems.Count; i++) {
                m_menuItems[i].Draw(gameTime, pos);
                pos += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }

        /// <summary>
        /// Only one action runs per call: down takes priority over up, and up over activate.
        /// Selection wraps, so with three items, down from index 2 goes to 0 and up from 0 goes to
        /// 2.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime) {
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex)) {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                if (m_iSelected >= m_menuItems.Count) {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex)) {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0) {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
            }
            else if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex)) {
                // Invokes whichever of Replay, ReturnMenu or EditScene was attached to the
                // selected item.
                m_menuItems[m_iSelected].ActivationAction();
            }
        }

        public override void Update(TimeTracker gameTime) {
            m_back.Update(gameTime);
            for (int i = 0; i < m_menuItems.Count; i++) {
                m_menuItems[i].Update(gameTime);
            }
        }
    }
}
