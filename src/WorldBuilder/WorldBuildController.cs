/*
 * Edits a stack of voxel animation frames, each a PROP_DIM-cube grid of colored blocks, through
 * gamepad menus and a cursor on the grid cell CAM_DIST units ahead of the camera. When a color
 * picker is open, HandleInput, Update and Draw send everything to it. Otherwise HandleInput runs a
 * camera menu (grid or free) and then the menu of the current tool, chosen by m_iToolType. The
 * create tool writes single blocks. The selector takes a start cell and then copies, cuts or fills
 * the box up to the cursor, and the paste tool stamps the held shape. Draw recomputes the
 * selection size each frame and the copy, cut and fill steps read that size, so they depend on
 * Draw having run since the cursor last moved.
 */
namespace WorldBuilder
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Menu;
    using Menu.Tools;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using PixelAnimator3d;
    using Primitives3D;
    using Renderer;
    using Renderer3D;
    using Screens;
    using SceneComponents;

    /// <summary>
    /// The scene shows one frame at a time, m_frameBoxes[m_iFrame]. Every frame switch erases the
    /// shown frame before adding the next, and block edits call UpdateShape on the current frame.
    /// </summary>
    public class WorldBuildController
    {
        /// <summary>
        /// Tool states stored in m_iToolType. The selector moves through TOOL_SELECT,
        /// TOOL_SELECT_END and TOOL_SELECTED in that order. CancelSelector relies on this order,
        /// treating any value above TOOL_SELECT as a selection in progress. Both tool switchers
        /// skip TOOL_EXTRACT.
        /// </summary>
        const int TOOL_CREATE = 0;
        const int TOOL_EXTRACT = 1;
        const int TOOL_SELECT = 2;
        const int TOOL_SELECT_END = 3;
        const int TOOL_SELECTED = 4;

        /// <summary>
        /// Distance along the look direction from the camera to the aimed cell. In grid mode
        /// TiltCamera also keeps LookVec at this length, so the camera orbits the cursor at this
        /// range.
        /// </summary>
        int CAM_DIST = 30;
        /// <summary>
        /// Edge length of every frame grid.
        /// </summary>
        int PROP_DIM = 64;

        /// <summary>
        /// HandleInput runs one of these camera menus, picked by m_bIsGridMode, before the tool
        /// menu.
        /// </summary>
        MenuContainer m_gridMenu, m_freeMoveMenu;
        CameraController m_cam;
        ComponentEditor m_scene;

        CubePrimitive m_cubeSel;
        bool m_bIsGridMode;
        /// <summary>
        /// Size of the cursor box: 1.1 per axis for a single cell, or the selection span plus 1.1
        /// while the end point is being chosen. Draw rewrites it every frame, and FillArea and
        /// CopyArea subtract 0.1 from it to get the whole-cell span.
        /// </summary>
        Vector3 m_vScale;
        /// <summary>
        /// Block type and color written by AddBlock, FillArea and PasteSelected's callers; CopyType
        /// and the color picker change them.
        /// </summary>
        byte m_activeType;
        Color m_activeColor;
        /// <summary>
        /// Shape held by the paste tool, copied or cut from the current frame. It is set by a
        /// non-empty copy and cleared by CancelSelector. While it is set, Draw moves it to the
        /// cursor instead of drawing the cursor box.
        /// </summary>
        ShapeHoldingBigBox m_selected;
        GridRenderHandler m_gridRenderer;
        MenuContainer m_CreateMenu;
        MenuContainer m_selectMenu1, m_selectMenu2, m_selectMenu3, m_selectMenu4;

        /// <summary>
        /// m_color is the swatch showing m_activeColor; m_colorBg is a wider black square drawn
        /// behind it as a border.
        /// </summary>
        SpriteInstance m_color, m_colorBg;

        List<ShapeHoldingBigBox> m_frameBoxes;

        /// <summary>
        /// m_iFrame indexes m_frameBoxes and stays in range: frame steps wrap, and RemoveFrame
        /// resets it to 0 when it falls off the end.
        /// </summary>
        int m_iFrame, m_iToolType;
        /// <summary>
        /// While this is non-null, the picker takes all input, updating and HUD drawing, and the
        /// tool menus are neither run nor drawn.
        /// </summary>
        ColorPicker m_colorPicker;

        /// <summary>
        /// Start cell set by SetSelectorStart; the end cell is captured when the selection is
        /// committed or filled.
        /// </summary>
        Vector3 m_vStartSelPoint, m_vEndSelPoint;

        /// <summary>
        /// HUD text built by UpdateFrameData. Any change to m_iFrame, the frame count or
        /// m_frameSpeed needs a call to it before it shows.
        /// </summary>
        string m_frameData;

        float m_frameSpeed;

        /// <summary>
        /// Frame-scope chooser opened by ReplaceColor when there is more than one frame. It is only
        /// reached while m_colorPicker is also set, because Update, HandleInput and Draw check the
        /// picker first.
        /// </summary>
        ColorPickModer m_choose = null; 

        /// <summary>
        /// Set by a press of A or RT seen in HandleInput and kept until neither button is held.
        /// AddBlock draws only while it is set, which ties drawing to a press seen outside the
        /// color picker.
        /// </summary>
        bool m_bCanCreate;

        /// <summary>
        /// Builds the camera menus and one menu per tool state, then the cursor cube, one empty
        /// PROP_DIM-cube frame and the color swatch. SwitchLookMode flips m_bIsGridMode from false,
        /// so the editor starts in grid mode. UpdateFrameData runs last because it reads
        /// m_frameBoxes.Count. The first frame is not added to the scene here; LoadDefaultFrame
        /// does that.
        /// </summary>
        public WorldBuildController(CameraController cam, ComponentEditor scene, GridRenderHandler gridRenderer) 
        {
            m_frameSpeed = 0.3f;

            m_colorPicker = null;
            m_gridRenderer = gridRenderer;
            m_cam = cam;
            m_scene = scene;
            m_freeMoveMenu = new MenuContainer(null);
            m_freeMoveMenu.AddItem(new FreeCameraMove(this));
            m_freeMoveMenu.AddItem(new FreeCameraAngle(this));

            m_freeMoveMenu.SetRenderScale();

            m_gridMenu = new MenuContainer(null);
            m_gridMenu.AddItem(new GridCameraAngle(this));
            m_gridMenu.AddItem(new GridMove(this));
            m_gridMenu.AddItem(new GridCameraZoom(this));

            m_gridMenu.SetRenderScale();

            m_CreateMenu = new MenuContainer("Pixel Creator");
            // Draw Pixel is bound to both A and RT, the two buttons HandleInput watches to set
            // m_bCanCreate.
            GenericHeldAcivator add = new GenericHeldAcivator(Buttons.A, AddBlock, "Draw Pixel", BUTTON_TYPES.A);
            add.AddButton(Buttons.RightTrigger, AddBlock, BUTTON_TYPES.RT);
            m_CreateMenu.AddItem(add);
            m_CreateMenu.AddItem(new GenericHeldAcivator(Buttons.LeftTrigger, EraseBlock, "Erase Pixel", BUTTON_TYPES.LT));            
            m_CreateMenu.AddItem(new GenericAcivator(Buttons.B, OpenColorSelector, "Choose Color", BUTTON_TYPES.B));
            m_CreateMenu.AddItem(new GenericHeldAcivator(Buttons.X, CopyType, "Copy Color", BUTTON_TYPES.X));
            m_CreateMenu.AddItem(new GenericAcivator(Buttons.Y, OpenReplaceColor, "Replace Color", BUTTON_TYPES.Y));

            FillCommonRemainder(m_CreateMenu, true, false);

            m_selectMenu1 = new MenuContainer("Area Selector");
            m_selectMenu1.AddItem(new GenericAcivator(Buttons.A, SetSelectorStart, "Select Start Point", BUTTON_TYPES.A));

            FillCommonRemainder(m_selectMenu1, false, true);

            m_selectMenu2 = new MenuContainer("Area Selector");
            m_selectMenu2.AddItem(new GenericAcivator(Buttons.A, SetSelectorEnd, "Copy Area", BUTTON_TYPES.A));
            m_selectMenu2.AddItem(new GenericAcivator(Buttons.X, SetSelectorEndCut, "Cut Area", BUTTON_TYPES.X));
            m_selectMenu2.AddItem(new GenericAcivator(Buttons.Y, FillArea, "Fill Area", BUTTON_TYPES.Y));
            m_selectMenu2.AddItem(new GenericAcivator(Buttons.B, CancelSelector, "Cancel", BUTTON_TYPES.B));

            FillCommonRemainder(m_selectMenu2, false, true);

            m_selectMenu3 = new MenuContainer("Area Selector");
            m_selectMenu3.AddItem(new GenericAcivator(Buttons.A, UnSelectEnd, "Change End Point", BUTTON_TYPES.A));
            m_selectMenu3.AddItem(new GenericAcivator(Buttons.B, CancelSelector, "Cancel", BUTTON_TYPES.B));
            m_selectMenu3.AddItem(new GenericAcivator(Buttons.X, CutTool, "Cut", BUTTON_TYPES.X));
            m_selectMenu3.AddItem(new GenericAcivator(Buttons.Y, CopyTool, "Copy", BUTTON_TYPES.Y));

            FillCommonRemainder(m_selectMenu3, false, true);

            m_selectMenu4 = new MenuContainer("Paste Tool");
            m_selectMenu4.AddItem(new GenericAcivator(Buttons.A, PasteSelected, "Paste", BUTTON_TYPES.A));
            m_selectMenu4.AddItem(new GenericAcivator(Buttons.B, CancelSelector, "Stop Pasting", BUTTON_TYPES.B));
            m_selectMenu4.AddItem(new GenericAcivator(Buttons.X, RotateSelectedRight, "Rotate Right", BUTTON_TYPES.X));
            m_selectMenu4.AddItem(new GenericAcivator(Buttons.Y, RotateSelectedForward, "Rotate Up", BUTTON_TYPES.Y));
            m_selectMenu4.AddItem(new GenericAcivator(Buttons.RightTrigger, MirrorSelected, "Mirror", BUTTON_TYPES.RT));
            m_selectMenu4.AddItem(new GenericAcivator(Buttons.LeftTrigger, FlipSelected, "Flip", BUTTON_TYPES.LT));

            FillCommonRemainder(m_selectMenu4, false, false);

            m_cubeSel = new CubePrimitive(m_scene.GraphicsDevice, 1);
            m_vScale = Vector3.One;
            m_bIsGridMode = false;
            SwitchLookMode();
            m_selected = null;
            m_activeType = 1;
            m_activeColor = Color.Gray;
            m_frameBoxes = new List<ShapeHoldingBigBox>();
            m_frameBoxes.Add(new ShapeHoldingBigBox(PROP_DIM, PROP_DIM, PROP_DIM));
            m_iFrame = 0;
            m_iToolType = TOOL_CREATE;

            
            // Both swatch sprites share one offset from the camera. The black one is 110 wide
            // against the colored one's 100, which leaves a visible border.
            m_color = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetCameraPosition() + new Vector2(200, -200), 130);
            m_colorBg = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetCameraPosition() + new Vector2(200, -200), 100);
            m_color.WidthScale = 100;
            m_colorBg.WidthScale = 110;

            m_colorBg.Color = Color.Black;
            m_colorBg.FlatColor = true;

            m_color.FlatColor = true;
            m_color.Color = m_activeColor;
            UpdateFrameData();
        }


        /// <summary>
        /// Each help method fills a panel from m_scene with one line per button. An entry with
        /// empty text lists a button that shares the line above it.
        /// </summary>
        public void OpenHelp1()
        {
            InstructionPanel panel = m_scene.CreatePanel();
            panel.Title = "Pixel Creator";
            panel.AddData(BUTTON_TYPES.A, "Draw Pixel - Add a new pixel block wherever the cursor is");
            panel.AddData(BUTTON_TYPES.RT, "");
            panel.AddData(BUTTON_TYPES.LT, "Erase Pixel - Removes a pixel block if the cursor is over one");
            panel.AddData(BUTTON_TYPES.B, "Choose Color - Changes the current active color for newly created\npixel blocks");
            panel.AddData(BUTTON_TYPES.X, "Copy Color - Changes the current active color to whatever block the\ncursor is over");
            panel.AddData(BUTTON_TYPES.Y, "Replace Color - Checks the color of the pixel block the cursor is over\nand replaces all blocks of the same color with a new color");
            panel.AddData(BUTTON_TYPES.DPAD_UD, "Next/Prev Frame - If you have multiple frames (added by START menu)\nthis will change the active frame being edited");
            panel.AddData(BUTTON_TYPES.DPAD_LR, "Area Selector - Changes to the Area Selection tool, which lets you cut,\n copy, or fill areas of pixel blocks");
            panel.AddData(BUTTON_TYPES.LS, "Move Cursor - Moves the cursor along the highlighted axis");
            panel.AddData(BUTTON_TYPES.RS, "Rotate View - Changes the camera angle. Can be used to change the\nhighlighted axis");
            panel.AddData(BUTTON_TYPES.LB, "Zoom Cursor - Moves the cursor forward and backward in space");
            panel.AddData(BUTTON_TYPES.RB, "");
        }

        public void OpenHelp2()
        {
            InstructionPanel panel = m_scene.CreatePanel();
            panel.Title = "Area Selector";
            panel.AddData(BUTTON_TYPES.A, "Select Start Point - Sets the starting corner of a selection area for\ncutting, copying, or flood filling.");
            panel.AddData(BUTTON_TYPES.A, "Copy Area - Will copy pixel blocks in the selected area and open the\npaste tool");
            panel.AddData(BUTTON_TYPES.X, "Cut Area - Will copy pixel blocks in the selected area, clear the area\nand open the paste tool");
            panel.AddData(BUTTON_TYPES.Y, "Fill Area - Will fully fill the selected area with blocks of the currently\nset pixel block color");
            panel.AddData(BUTTON_TYPES.B, "Cancel - Clears the currently set selection starting point");
            panel.AddData(BUTTON_TYPES.DPAD_UD, "Next/Prev Frame - If you have multiple frames (added by START menu)\nthis will change the active frame being edited");
            panel.AddData(BUTTON_TYPES.DPAD_LR, "Pixel Creator - Changes to the Pixel Creation tool, which lets you drop,\n pixel blocks and modify colors");
            panel.AddData(BUTTON_TYPES.LS, "Move Cursor - Moves the cursor along the highlighted axis");
            panel.AddData(BUTTON_TYPES.RS, "Rotate View - Changes the camera angle. Can be used to change the\nhighlighted axis");
            panel.AddData(BUTTON_TYPES.LB, "Zoom Cursor - Moves the cursor forward and backward in space");
            panel.AddData(BUTTON_TYPES.RB, "");
        }
        public void OpenHelp3()
        {
            InstructionPanel panel = m_scene.CreatePanel();
            panel.Title = "Paste Tool";
            panel.AddData(BUTTON_TYPES.A, "Paste - Add a copy of the set of pixel blocks to the scene at the current\nlocation");
            panel.AddData(BUTTON_TYPES.B, "Stop Pasting - Clear the pasteable set of pixel blocks and return to\nthe Area Selector tool");
            panel.AddData(BUTTON_TYPES.X, "Rotate - Rotate the held set of pixel blocks");
            panel.AddData(BUTTON_TYPES.Y, "");
            panel.AddData(BUTTON_TYPES.RT, "Mirror/Flip - Flips the held set of pixel blocks");
            panel.AddData(BUTTON_TYPES.LT, "");

            panel.AddData(BUTTON_TYPES.DPAD_UD, "Next/Prev Frame - If you have multiple frames (added by START menu)\nthis will change the active frame being edited");
            panel.AddData(BUTTON_TYPES.DPAD_LR, "Pixel Creator - Changes to the Pixel Creation tool, which lets you drop,\n pixel blocks and modify colors");
            panel.AddData(BUTTON_TYPES.LS, "Move Cursor - Moves the cursor along the highlighted axis");
            panel.AddData(BUTTON_TYPES.RS, "Rotate View - Changes the camera angle. Can be used to change the\nhighlighted axis");
            panel.AddData(BUTTON_TYPES.LB, "Zoom Cursor - Moves the cursor forward and backward in space");
            panel.AddData(BUTTON_TYPES.RB, "");
        }

        /// <summary>
        /// Adds the current frame to the scene, which the constructor leaves to the caller.
        /// </summary>
        public void LoadDefaultFrame()
        {
            m_scene.AddShape(m_frameBoxes[m_iFrame], false);
        }

        /// <summary>
        /// Appends the controls shared by every tool menu and calls SetRenderScale once all items
        /// are in. isCreateTool picks the D-pad label and help page. When isCreateTool is false,
        /// isSelector chooses OpenHelp2 over OpenHelp3.
        /// </summary>
        public void FillCommonRemainder(MenuContainer container, bool isCreateTool, bool isSelector)
        {
            // Only the first button of each D-pad pair has a label; the second uses
            // BUTTON_TYPES.NIL, so one help line covers both.
            container.AddItem(new GenericAcivator(Buttons.DPadUp, NextFrame, "Next/Prev Frame", BUTTON_TYPES.DPAD_UD));
            container.AddItem(new GenericAcivator(Buttons.DPadDown, PrevFrame, "", BUTTON_TYPES.NIL));

            if (isCreateTool)
            {
                // Either D-pad direction toggles between the create tool and the selector, since
                // each switcher has only those two outcomes.
                container.AddItem(new GenericAcivator(Buttons.DPadLeft, ChangeToolRight, "Area Selector", BUTTON_TYPES.DPAD_LR));
            }
            else
            {
                container.AddItem(new GenericAcivator(Buttons.DPadLeft, ChangeToolRight, "Pixel Creator", BUTTON_TYPES.DPAD_LR));
            }
            container.AddItem(new GenericAcivator(Buttons.DPadRight, ChangeToolLeft, "", BUTTON_TYPES.NIL));




            // These entries call DoNone, so they only label the stick and shoulder controls. The
            // camera menus run in HandleInput do the actual movement.
            container.AddItem(new GenericAcivator(Buttons.LeftStick, DoNone, "Move Cursor", BUTTON_TYPES.LS));
            container.AddItem(new GenericAcivator(Buttons.RightStick, DoNone, "Rotate View", BUTTON_TYPES.RS));

            GenericAcivator action = new GenericAcivator(Buttons.LeftShoulder, DoNone, "Zoom Cursor", BUTTON_TYPES.LB);
            action.AddButton(Buttons.RightShoulder, DoNone, BUTTON_TYPES.RB);
            container.AddItem(action);

            if (isCreateTool)
            {
                container.AddItem(new GenericAcivator(Buttons.Back, OpenHelp1, "Help", BUTTON_TYPES.BACK));
            }
            else if(isSelector)
            {
                container.AddItem(new GenericAcivator(Buttons.Back, OpenHelp2, "Help", BUTTON_TYPES.BACK));
            }
            else
            {
                container.AddItem(new GenericAcivator(Buttons.Back, OpenHelp3, "Help", BUTTON_TYPES.BACK));
            }

            container.SetRenderScale();
        }

        private void DoNone()
        {
            return;
        }


        /// <summary>
        /// Setting this does not refresh m_frameData; call UpdateFrameData to show the new value.
        /// </summary>
        public float FrameSpeed
        {
            get { return m_frameSpeed; }
            set { m_frameSpeed = value; }
        }

        /// <summary>
        /// Returns the live list, so changes made through it change the edited frames directly.
        /// </summary>
        public List<ShapeHoldingBigBox> Frames
        {
            get
            {
                return m_frameBoxes;
            }
        }

        /// <summary>
        /// Writes the whole frame list and m_frameSpeed through AnimComponent.SaveDefinition,
        /// passing true for its flag.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            AnimComponent.SaveDefinition(writer, m_frameBoxes, true, m_frameSpeed);
        }
        

        /// <summary>
        /// Advances the chooser if it is open, otherwise the picker. With no picker open there is
        /// nothing to update here.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            if (m_colorPicker != null)
            {
                if (m_choose != null)
                {
                    m_choose.Update(gameTime);
                }
                else
                {
                    m_colorPicker.Update(gameTime);
                }
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            if (m_colorPicker != null)
            {
                if (m_choose != null)
                {
                    m_choose.HandleInput(gameTime);
                }
                else
                {
                    m_colorPicker.HandleInput(gameTime);
                }
            }
            else
            {
                // The flag is raised before the menus run, so AddBlock, called from the create
                // menu in this same pass, sees it.
                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.A) ||
                    ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger))
                {
                    m_bCanCreate = true;
                }

                if (m_bIsGridMode)
                {
                    m_gridMenu.HandleInput(gameTime);
                }
                else
                {
                    m_freeMoveMenu.HandleInput(gameTime);
                }

                // Each selector state has its own menu, so A means set start, copy or paste
                // depending on m_iToolType. TOOL_EXTRACT has no menu.
                if (m_iToolType == TOOL_CREATE)
                {
                    m_CreateMenu.HandleInput(gameTime);
                }
                else if (m_iToolType == TOOL_EXTRACT)
                {
                }
                else if (m_iToolType == TOOL_SELECT)
                {
                    m_selectMenu1.HandleInput(gameTime);
                }
                else if (m_iToolType == TOOL_SELECT_END)
                {
                    m_selectMenu2.HandleInput(gameTime);
                }

                else if (m_iToolType == TOOL_SELECTED)
                {
                    m_selectMenu4.HandleInput(gameTime);
                }

                // Cleared only after the menus ran, so a release takes effect once this pass has
                // used the flag.
                if (!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A) &&
                    !ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger))
                {
                    m_bCanCreate = false;
                }
            }
        }

        /// <summary>
        /// Example: a camera at (10, 5, 0) looking along (0, 0, 2) gives (10, 5, 30). Math.Round
        /// rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14. The result itself is not
        /// clamped; MoveGridTarget keeps it inside the grid.
        /// </summary>
        public Vector3 GetAimGridCenter()
        {
            Vector3 lookVec = m_cam.LookVec;
            // Normalizing makes the reach exactly CAM_DIST whatever LookVec's length.
            lookVec.Normalize();
            Vector3 target = m_cam.CamPos + lookVec * CAM_DIST;

            target.X = (int)Math.Round(target.X);
            target.Y = (int)Math.Round(target.Y);
            target.Z = (int)Math.Round(target.Z);

            return target;
        }

        /// <summary>
        /// Draws either the cursor box with its axis lines and edges, or the held shape at the
        /// cursor, then the HUD.
        /// </summary>
        public void Draw(TimeTracker gameTime, Matrix view, Matrix projection)
        {
            Matrix[] world = new Matrix[4];

            Vector3 target = GetAimGridCenter();

            // While the end point is chosen, the box spans from the start cell to the cursor.
            // Example: start (10, 10, 10) and cursor (13, 10, 8) give |diff| (3, 0, 2), scale
            // (4.1, 1.1, 3.1) and center (11.5, 10, 9). The box then runs from 9.45 to 13.55 on X,
            // enclosing cells 10 to 13 with 0.05 to spare on each side.
            if (m_iToolType == TOOL_EXTRACT ||
                m_iToolType == TOOL_SELECT_END)
            {
                m_vScale = (target - m_vStartSelPoint);

                m_vScale.X = Math.Abs(m_vScale.X);
                m_vScale.Y = Math.Abs(m_vScale.Y);
                m_vScale.Z = Math.Abs(m_vScale.Z);

                m_vScale += (new Vector3(1.1f, 1.1f, 1.1f));

                target = ((target + m_vStartSelPoint) / 2.0f);
            }
            else
            {
                m_vScale = new Vector3(1.1f, 1.1f, 1.1f);
            }



            // world[0] is the cursor box. Its fourth-column entries M14, M24, M34 and M44 are
            // overwritten with fixed values that go to m_cubeSel.Draw with the matrix. The scale
            // and translation sit in the diagonal and the fourth row.
            Matrix.CreateScale(ref m_vScale, out world[0]);
            world[0] *= Matrix.CreateTranslation(target);
            world[0].M14 = 0.6f;
            world[0].M24 = 0.6f;
            world[0].M34 = 0.6f;
            world[0].M44 = 50.99f;

            // Each axis line is the cursor box stretched to 128 along one axis, twice PROP_DIM.
            // Centered on any cell from 0 to 63, it therefore reaches past both ends of the grid.
            // Each line shrinks by a slightly different amount, so the three lines and the cursor
            // box all differ in size.
            Vector3 xLineScale = m_vScale;
            xLineScale.X = 128;
            xLineScale -= (new Vector3(0.11f, 0.11f, 0.11f));

            Vector3 yLineScale = m_vScale;
            yLineScale.Y = 128;
            yLineScale -= (new Vector3(0.111f, 0.111f, 0.111f));

            Vector3 zLineScale = m_vScale;
            zLineScale.Z = 128;
            zLineScale -= (new Vector3(0.12f, 0.12f, 0.12f));


            // world[1], world[2] and world[3] are the X, Y and Z lines. Each has one nonzero entry
            // among M14, M24 and M34, on its own axis.
            Matrix.CreateScale(ref xLineScale, out world[1]);
            world[1] *= Matrix.CreateTranslation(target);
            world[1].M14 = 0.2f;
            world[1].M24 = 0.0f;
            world[1].M34 = 0.0f;
            world[1].M44 = 50.99f;

            Matrix.CreateScale(ref yLineScale, out world[2]);
            world[2] *= Matrix.CreateTranslation(target);
            world[2].M14 = 0.0f;
            world[2].M24 = 0.2f;
            world[2].M34 = 0.0f;
            world[2].M44 = 50.99f;

            Matrix.CreateScale(ref zLineScale, out world[3]);
            world[3] *= Matrix.CreateTranslation(target);
            world[3].M14 = 0.0f;
            world[3].M24 = 0.0f;
            world[3].M34 = 0.2f;
            world[3].M44 = 50.99f;

            // This is the same test MoveGridTarget uses. When the view faces mostly along Z, the
            // lines keep one set of values. When it faces mostly along X, the X and Z values
            // change and the X and Z line matrices swap places in the array.
            if (Math.Abs(m_cam.LookVec.X) <= Math.Abs(m_cam.LookVec.Z))
            {
                world[1].M14 = 0.4f;
                world[2].M24 = 0.4f;
                world[3].M34 = 0.1f;
            }
            else
            {
                world[1].M14 = 0.1f;
                world[3].M34 = 0.6f;
                world[2].M24 = 0.4f;
                Matrix temp = world[1];
                world[1] = world[3];
                world[3] = temp;
            }



            

            // A held shape replaces the cursor: it is moved to target each frame, and the box,
            // lines and edges are not drawn.
            if (m_selected != null)
            {
                m_selected.SetWorldPosition(ref target);
            }
            else
            {
                // Twelve thin bars trace the cursor box's edges. Angles π/4 + k·π/2, for k from 0
                // to 3, have cosines and sines of ±√2/2. Scaling by m_vScale·√2/2 turns these into
                // offsets of plus or minus half the box size; for scale 1.1 that is (±0.55, ±0.55,
                // 0). Each bar keeps the full box length on its own axis and 0.11 on the other
                // two.
                Matrix[] edgeWorld = new Matrix[12];
                Vector3 edgeScale = m_vScale;
                edgeScale.X = 0.11f;
                edgeScale.Y = 0.11f;
                // Bars 0 to 3 run along Z at the four X-Y corners.
                for (int i = 0; i < 4; i++)
                {
                    Matrix.CreateScale(ref edgeScale, out edgeWorld[i]);
                    float rAng = MathHelper.Pi / 4 + 2 * MathHelper.Pi * ((float)(i % 4) / 4);
                    edgeWorld[i] *= Matrix.CreateTranslation((target) + m_vScale * (float)Math.Sqrt(2) / 2.0f * new Vector3((float)Math.Cos(rAng), (float)Math.Sin(rAng), 0.0f));
                    edgeWorld[i].M14 = 0.0f;
                    edgeWorld[i].M24 = 0.0f;
                    edgeWorld[i].M34 = 0.0f;
                    edgeWorld[i].M44 = 0.0f;
                }
                edgeScale = m_vScale;
                edgeScale.X = 0.11f;
                edgeScale.Z = 0.11f;
                // Bars 4 to 7 run along Y; i % 4 reuses the same four corner angles, here in the
                // X-Z plane.
                for (int i = 4; i < 8; i++)
                {
                    Matrix.CreateScale(ref edgeScale, out edgeWorld[i]);
                    float rAng = MathHelper.Pi / 4 + 2 * MathHelper.Pi * ((float)(i % 4) / 4);
                    edgeWorld[i] *= Matrix.CreateTranslation((target) + m_vScale * (float)Math.Sqrt(2) / 2.0f * new Vector3((float)Math.Cos(rAng), 0.0f, (float)Math.Sin(rAng)));
                    edgeWorld[i].M14 = 0.0f;
                    edgeWorld[i].M24 = 0.0f;
                    edgeWorld[i].M34 = 0.0f;
                    edgeWorld[i].M44 = 0.0f;
                }
                edgeScale = m_vScale;
                edgeScale.Z = 0.11f;
                edgeScale.Y = 0.11f;
                // Bars 8 to 11 run along X at the four Y-Z corners.
                for (int i = 8; i < 12; i++)
                {
                    Matrix.CreateScale(ref edgeScale, out edgeWorld[i]);
                    float rAng = MathHelper.Pi / 4 + 2 * MathHelper.Pi * ((float)(i % 4) / 4);
                    edgeWorld[i] *= Matrix.CreateTranslation(target + m_vScale * (float)Math.Sqrt(2) / 2.0f * new Vector3(0.0f, (float)Math.Cos(rAng), (float)Math.Sin(rAng)));
                    edgeWorld[i].M14 = 0.0f;
                    edgeWorld[i].M24 = 0.0f;
                    edgeWorld[i].M34 = 0.0f;
                    edgeWorld[i].M44 = 0.0f;
                }
                // The edges draw with the blend state already set, and the box and lines then draw
                // additively. Opaque is restored afterwards, so later drawing is not left
                // additive.
                m_cubeSel.Draw(edgeWorld, view, projection, m_cam.CamPos);
                m_scene.GraphicsDevice.BlendState = BlendState.Additive;
                m_cubeSel.Draw(world, view, projection, m_cam.CamPos);
                m_scene.GraphicsDevice.BlendState = BlendState.Opaque;
            }

            // The HUD is skipped while the scene is paused.
            if(!m_scene.IsPaused)
            {
                SceneRenderer.DrawStringCentered(fonts.META_HUD, m_frameData, SceneRenderer.GetCameraPosition() + new Vector2(0, 200), Color.Black, 100);

                if (m_colorPicker != null)
                {
                    if (m_choose != null)
                    {
                        m_choose.Draw(gameTime);
                    }
                    else
                    {
                        m_colorPicker.Draw(gameTime);
                    }
                }
                else
                {
                    m_colorBg.Draw(gameTime);
                    m_color.Draw(gameTime);

                    if (m_iToolType == TOOL_CREATE)
                    {
                        m_CreateMenu.Draw(gameTime);
                    }
                    else if (m_iToolType == TOOL_EXTRACT)
                    {
                    }
                    else if (m_iToolType == TOOL_SELECT)
                    {
                        m_selectMenu1.Draw(gameTime);
                    }
                    else if (m_iToolType == TOOL_SELECT_END)
                    {
                        m_selectMenu2.Draw(gameTime);
                    }

                    else if (m_iToolType == TOOL_SELECTED)
                    {
                        m_selectMenu4.Draw(gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles between grid and free camera and puts the camera one LookVec behind the current
        /// aim cell. When LookVec has length CAM_DIST, as grid-mode TiltCamera leaves it, the new
        /// aim is that same cell.
        /// </summary>
        public void SwitchLookMode()
        {
            m_bIsGridMode = !m_bIsGridMode;

            m_cam.CamPos = GetAimGridCenter() - m_cam.LookVec;
        }

        /// <summary>
        /// Maps stick-relative steps onto world axes by the horizontal axis the camera faces most.
        /// Facing mostly along X, x moves world Z and z moves world X, each signed by LookVec.X.
        /// Otherwise x moves world X with the sign opposite to LookVec.Z, and z moves world Z.
        /// Example: looking along +Z, x = 1 moves the camera by (-1, 0, 0). y always moves world Y.
        /// </summary>
        public void MoveGridTarget(int x, int y, int z)
        {
            if (Math.Abs(m_cam.LookVec.X) > Math.Abs(m_cam.LookVec.Z))
            {
                m_cam.CamPos += new Vector3( Math.Sign(m_cam.LookVec.X) * z, y, Math.Sign(m_cam.LookVec.X) * x);
            }
            else
            {
                m_cam.CamPos += new Vector3(-Math.Sign(m_cam.LookVec.Z) * x, y, Math.Sign(m_cam.LookVec.Z) * z);
            }

            Vector3 target = GetAimGridCenter();
            // If the new aim leaves 0 to PROP_DIM - 1 on any axis, the same call with negated
            // steps reverses the move. The aim is expected to start inside the grid, so that inner
            // call passes every check and ends there.
            if (target.X < 0)
            {
                MoveGridTarget(-x, -y, -z);
            }
            else if (target.X >= PROP_DIM)
            {
                MoveGridTarget(-x, -y, -z);
            }
            else if (target.Y < 0)
            {
                MoveGridTarget(-x, -y, -z);
            }
            else if (target.Y >= PROP_DIM)
            {
                MoveGridTarget(-x, -y, -z);
            }
            else if (target.Z < 0)
            {
                MoveGridTarget(-x, -y, -z);
            }
            else if (target.Z >= PROP_DIM)
            {
                MoveGridTarget(-x, -y, -z);
            }
        }

        /// <summary>
        /// Yaws about world Y and pitches about the horizontal axis perpendicular to the view, both
        /// scaled by SaveManager.ModifiedSensitivity. In grid mode the camera orbits the point
        /// CAM_DIST ahead, keeping that point fixed. In free mode only the look direction changes.
        /// In both modes LookVec ends with length CAM_DIST.
        /// </summary>
        public void TiltCamera(Vector2 v)
        {
            v *= SaveManager.ModifiedSensitivity;

            Vector3 rot = m_cam.LookVec;
            Vector3 pos = m_cam.CamPos;
            rot.Normalize();
            rot *= CAM_DIST;
            Vector3 target = pos + rot;

            Matrix yawRotation = Matrix.CreateRotationY(-v.X);

            // (rot.Z, 0, -rot.X) is horizontal and perpendicular to the view's horizontal
            // direction. It needs rot to have a horizontal part, which the pitch limit below
            // preserves.
            Vector3 perp = new Vector3(rot.Z, 0, -rot.X);
            perp.Normalize();
            Matrix pitchRotation = Matrix.CreateFromAxisAngle(perp, v.Y);

            Vector3.Transform(ref rot, ref yawRotation, out rot);
            // Pitch is applied only while |rot.Y| is under 0.9·CAM_DIST = 27, about 64 degrees
            // from horizontal, or when v.Y and rot.Y share a sign. Under this axis choice, a
            // shared sign turns the view back toward horizontal. Example: rot (0, 0, 30) pitched
            // by a positive v.Y gets a negative Y.
            if (Math.Abs(rot.Y) < CAM_DIST * .9f || Math.Sign(v.Y) == Math.Sign(rot.Y))
            {
                Vector3.Transform(ref rot, ref pitchRotation, out rot);
            }

            if (m_bIsGridMode)
            {
                m_cam.CamPos = target - rot;
                m_cam.LookVec = rot;
            }
            else
            {
                m_cam.LookVec = rot;
            }
        }

        /// <summary>
        /// The step length is f·10 times LookVec's length, so after TiltCamera, with length
        /// CAM_DIST, f = 1 moves 300 units.
        /// </summary>
        public void TravelFreeForward(float f)
        {
            m_cam.CamPos = m_cam.CamPos + m_cam.LookVec * f * 10.0f;
        }

        /// <summary>
        /// Moves sideways along (-Z, 0, X) of the view's horizontal part, rescaled to LookVec's
        /// full length like TravelFreeForward. Example: LookVec (0, 0, 30) and f = 1 move the
        /// camera by (-300, 0, 0).
        /// </summary>
        public void StrafeCamera(float f)
        {
            Vector3 horizLook = m_cam.LookVec;
            horizLook.Y = 0;
            horizLook.Normalize();
            horizLook *= m_cam.LookVec.Length();
            m_cam.CamPos = m_cam.CamPos + new Vector3(-horizLook.Z, 0, horizLook.X) * f * 10.0f;
        }

        /// <summary>
        /// With nothing held, writes the active type and color at the aim cell, and the scene
        /// updates only when SetBlock returns true. With a shape held, it pastes instead.
        /// </summary>
        public void AddBlock()
        {
            if (m_bCanCreate)
            {
                bool changed = false;
                if (m_selected == null)
                {
                    Vector3 target = GetAimGridCenter();
                    changed = m_frameBoxes[m_iFrame].SetBlock((int)target.X, (int)target.Y, (int)target.Z, m_activeType, m_activeColor);
                }
                else
                {
                    changed = true;
                    PasteSelected();
                }

                if (changed)
                {
                    m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
                }
            }
        }

        public void EraseBlock()
        {
            // Erasing is suppressed while A or RT is held, so drawing wins when both are pressed.
            if(!ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.RightTrigger) &&
                !ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, Buttons.A))
            {
                Vector3 target = GetAimGridCenter();
                if (m_frameBoxes[m_iFrame].ClearBlock((int)target.X, (int)target.Y, (int)target.Z))
                {
                    m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
                }
            }
        }

        /// <summary>
        /// Picks up the type and color of the block under the cursor. Each is kept unchanged when
        /// the cell reads null, and the swatch follows the color.
        /// </summary>
        public void CopyType()
        {
            Vector3 target = GetAimGridCenter();
            Nullable<byte> type = m_frameBoxes[m_iFrame].GetBlockType((int)target.X, (int)target.Y, (int)target.Z);
            if (type != null)
            {
                m_activeType = (byte)type;
            }

            Nullable<Color> color = m_frameBoxes[m_iFrame].GetBlockColor((int)target.X, (int)target.Y, (int)target.Z);
            if (color != null)
            {
                m_activeColor = (Color)color;
                m_color.Color = m_activeColor;
            }
        }

        /// <summary>
        /// The picker calls SetColor on a choice and CancelColor on cancel; both close it by
        /// clearing m_colorPicker.
        /// </summary>
        public void OpenColorSelector()
        {
            m_colorPicker = new ColorPicker("Choose a Color", SetColor, CancelColor);
        }

        public void SetColor(Color c)
        {
            m_colorPicker = null;
            m_activeColor = c;
            m_color.Color = m_activeColor;
        }

        public void CancelColor(Color c)
        {
            m_colorPicker = null;
        }

        /// <summary>
        /// Opens the same picker routed to ReplaceColor. The color to be replaced is read from the
        /// cursor cell later, in RealReplace, not now.
        /// </summary>
        public void OpenReplaceColor()
        {
            m_colorPicker = new ColorPicker("Replace Block Color", ReplaceColor, CancelColor);
        }

        /// <summary>
        /// With more than one frame, opens a ColorPickModer holding the chosen color, and
        /// m_colorPicker stays set so input keeps reaching it. With a single frame, it applies the
        /// change to all frames, which is just that one.
        /// </summary>
        public void ReplaceColor(Color c)
        {
            if (m_frameBoxes.Count > 1)
            {
                m_choose = new ColorPickModer(c, this);
            }
            else
            {
                RealReplace(c, true);
            }
        }

        /// <summary>
        /// Reads the color of the block under the cursor in the current frame and recolors every
        /// block of that color, either in all frames or only the current one. Example: cursor on a
        /// red block, c blue, allFrames true turns red blue in each frame. On an empty cell nothing
        /// is recolored, but the picker still closes and c becomes the active color.
        /// </summary>
        public void RealReplace(Color c, bool allFrames)
        {
            m_choose = null;
            Vector3 target = GetAimGridCenter();
            Nullable<Color> currentColor = m_frameBoxes[m_iFrame].GetBlockColor((int)target.X, (int)target.Y, (int)target.Z);

            if (currentColor != null)
            {
                if (allFrames)
                {
                    for (int i = 0; i < m_frameBoxes.Count; i++)
                    {
                        m_frameBoxes[i].ReplaceColor(currentColor.Value, c);
                    }
                }
                else
                {
                    m_frameBoxes[m_iFrame].ReplaceColor(currentColor.Value, c);
                }
                // Only the current frame is refreshed because it is the one in the scene.
                m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
            }
            m_colorPicker = null;
            SetColor(c);
        }

        /// <summary>
        /// Records the start cell and moves to choosing the end, where Draw begins sizing m_vScale
        /// from this cell.
        /// </summary>
        public void SetSelectorStart()
        {
            m_vStartSelPoint = GetAimGridCenter();
            m_iToolType = TOOL_SELECT_END;
        }

        /// <summary>
        /// Copies the box into m_selected. An empty box leaves m_selected null and the tool stays
        /// in TOOL_SELECT_END, so another end can be picked.
        /// </summary>
        public void SetSelectorEnd()
        {
            m_vEndSelPoint = GetAimGridCenter();
            CopyArea(false);

            if (m_selected != null)
            {
                m_iToolType = TOOL_SELECTED;
            }
        }

        /// <summary>
        /// Like SetSelectorEnd, but CopyArea also clears the copied cells from the current frame.
        /// </summary>
        public void SetSelectorEndCut()
        {
            m_vEndSelPoint = GetAimGridCenter();
            CopyArea(true);
            
            if (m_selected != null)
            {
                m_iToolType = TOOL_SELECTED;
            }
        }

        public void UnSelectEnd()
        {
        }

        /// <summary>
        /// Recomputes m_vScale as the span from the start cell to the cursor, moves m_selected to
        /// the midpoint and adds it to the scene. Callers erase the previous held shape first,
        /// because they replace m_selected and the old object would otherwise stay in the scene. In
        /// TOOL_SELECTED the next Draw resets m_vScale and moves the shape to the cursor.
        /// </summary>
        public void UpdateSelected()
        {
            Vector3 target = GetAimGridCenter();
           

            m_vScale = (target - m_vStartSelPoint);

            m_vScale.X = Math.Abs(m_vScale.X);
            m_vScale.Y = Math.Abs(m_vScale.Y);
            m_vScale.Z = Math.Abs(m_vScale.Z);

            m_vScale += (new Vector3(1.1f, 1.1f, 1.1f));

            target = ((target + m_vStartSelPoint) / 2.0f);

            m_selected.SetWorldPosition(ref target);
            m_scene.AddShape(m_selected, true);
        }

        /// <summary>
        /// Reads m_selected.World, so it requires a held shape.
        /// </summary>
        public Matrix SelectedWorldMatrix
        {
            get
            {
                return m_selected.World;
            }
        }

        /// <summary>
        /// The erase must come before the assignment, while m_selected still refers to the shape in
        /// the scene. The result of RotateShape(false) replaces the held shape;
        /// RotateSelectedForward passes true.
        /// </summary>
        public void RotateSelectedRight()
        {
            m_scene.EraseShape(m_selected, true);
            m_selected = m_selected.RotateShape(false);
            
            UpdateSelected();
        }

        public void RotateSelectedForward()
        {
            m_scene.EraseShape(m_selected, true);
            m_selected = m_selected.RotateShape(true);

            UpdateSelected();
        }

        /// <summary>
        /// Acts only above TOOL_SELECT, that is, while an end point is being chosen or a shape is
        /// held. It drops back to picking a start and removes any held shape from the scene. In
        /// TOOL_CREATE or TOOL_SELECT it does nothing.
        /// </summary>
        public void CancelSelector()
        {
            if(m_iToolType > TOOL_SELECT)
            {
                m_iToolType = TOOL_SELECT;
                if(m_selected != null)
                {
                    m_scene.EraseShape(m_selected, true);
                    m_vScale = new Vector3(1.1f, 1.1f, 1.1f);
                    m_selected = null;
                }
            }
        }

        public void CutTool()
        {

        }

        public void CopyTool()
        {

        }

        /// <summary>
        /// FlipShape(true) here and FlipShape(false) in MirrorSelected. Both otherwise follow
        /// RotateSelectedRight: erase, replace, then UpdateSelected.
        /// </summary>
        public void FlipSelected()
        {
            m_scene.EraseShape(m_selected, true);
            m_selected = m_selected.FlipShape(true);

            UpdateSelected();
        }

        public void MirrorSelected()
        {
            m_scene.EraseShape(m_selected, true);
            m_selected = m_selected.FlipShape(false);

            UpdateSelected();
        }

        public void OpenCopyTool()
        {

        }

        /// <summary>
        /// Fills every cell of the selection box with the active block. vOffset strips the 0.1
        /// margin from m_vScale, and the loops start at the rounded-up low corner. Example:
        /// m_vScale (4.1, 1.1, 3.1) gives vOffset (4, 1, 3) and low corner (9.5, 9.5, 7.5). Then x
        /// runs 10 to 13, y is 10 and z runs 8 to 10, exactly the cells between start and cursor.
        /// </summary>
        public void FillArea()
        {
            m_vEndSelPoint = GetAimGridCenter();


            Vector3 vOffset = m_vScale - new Vector3(0.1f, 0.1f, 0.1f);
            Vector3 target = (m_vStartSelPoint + m_vEndSelPoint) / 2.0f - vOffset/2.0f;

            for (int x = (int) Math.Ceiling(target.X); x < target.X + vOffset.X; x++)
            {
                for (int y = (int)Math.Ceiling(target.Y); y < target.Y + vOffset.Y; y++)
                {
                    for (int z = (int)Math.Ceiling(target.Z); z < target.Z + vOffset.Z; z++)
                    {
                        m_frameBoxes[m_iFrame].SetBlock(x, y, z, m_activeType, m_activeColor);
                    }
                }
                
                // CancelSelector runs inside the x loop, and after its first call the tool is
                // TOOL_SELECT, so later calls do nothing. The bounds use the local vOffset and
                // target, so resetting m_vScale does not change the fill.
                CancelSelector();
            }
            m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
        }

        /// <summary>
        /// Converts the box's low corner and size to whole-cell bounds. Example: v (9.5, 9.5, 7.5)
        /// and scale (4, 1, 3) give X 10 and 13, Y 10 and 10, Z 8 and 10, the same cells FillArea
        /// fills.
        /// </summary>
        public void ClearArea(Vector3 v, Vector3 scale)
        {
            m_frameBoxes[m_iFrame].ClearArea((int)Math.Ceiling(v.X), (int)(v.X + scale.X), (int)Math.Ceiling(v.Y), (int)(v.Y + scale.Y), (int)Math.Ceiling(v.Z), (int)(v.Z + scale.Z));
            m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
        }

        /// <summary>
        /// Uses FillArea's corner math to extract a vOffset-sized shape from the rounded-up low
        /// corner of the current frame. An empty result is dropped before any clearing, so cutting
        /// empty space changes nothing. Otherwise the shape is added to the scene as the selection.
        /// </summary>
        public void CopyArea(bool andClear)
        {
            Vector3 vOffset = m_vScale - new Vector3(0.1f, 0.1f, 0.1f);
            Vector3 target = (m_vStartSelPoint + m_vEndSelPoint) / 2.0f - vOffset / 2.0f;

            m_selected = m_frameBoxes[m_iFrame].ExtractShape((new Vector3((int)Math.Ceiling(target.X), (int)Math.Ceiling(target.Y), (int)Math.Ceiling(target.Z))), vOffset);
                
            if(m_selected.Empty)
            {
                m_selected = null;
                return;
            }

            if(andClear)
            {
                ClearArea(target, vOffset);
            }

            m_scene.AddShape(m_selected, true);
        }

        public void CancelAction()
        {

        }

        /// <summary>
        /// Writes each non-empty cell of the held shape into the current frame, placing the shape's
        /// (0, 0, 0) cell on the aim cell. Empty cells of the shape leave the frame's blocks as
        /// they are. A color is expected wherever a type is present, since the cast to Color needs
        /// a value.
        /// </summary>
        public void PasteSelected()
        {
            if (m_selected != null)
            {
                Vector3 target = GetAimGridCenter();
                for (int x = 0; x < m_selected.XDim; x++)
                {
                    for (int y = 0; y < m_selected.YDim; y++)
                    {
                        for (int z = 0; z < m_selected.ZDim; z++)
                        {
                            Nullable<byte> type = m_selected.GetBlockType(x, y, z);
                            Nullable<Color> color = m_selected.GetBlockColor(x, y, z);

                            if (type != null)
                            {
                                m_frameBoxes[m_iFrame].SetBlock((int)target.X + x, (int)target.Y + y, (int)target.Z + z, (byte)type, (Color)color);
                            }
                        }
                    }
                }
                m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
            }
        }

        /// <summary>
        /// Toggles between create and selector. From TOOL_CREATE, the step lands on TOOL_EXTRACT
        /// and is moved on to TOOL_SELECT. From any selector state it goes above TOOL_SELECT, so
        /// CancelSelector clears the selection and the tool returns to TOOL_CREATE.
        /// </summary>
        public void ChangeToolRight()
        {
            m_iToolType++;
            if(m_iToolType == TOOL_EXTRACT)
            {
                m_iToolType = TOOL_SELECT;
            }
            if (m_iToolType > TOOL_SELECT)
            {
                CancelSelector();
                m_iToolType = TOOL_CREATE;
            }
        }

        /// <summary>
        /// From TOOL_CREATE, the step goes below zero and wraps to TOOL_SELECT. From a selector
        /// state it lands at TOOL_EXTRACT or above and returns to TOOL_CREATE. CancelSelector
        /// clears a held shape only when the step started from TOOL_SELECTED, because only then is
        /// the decremented value still above TOOL_SELECT.
        /// </summary>
        public void ChangeToolLeft()
        {
            m_iToolType--;
            if(m_iToolType >= TOOL_EXTRACT)
            {
                CancelSelector();
                m_iToolType = TOOL_CREATE;
            }

            if (m_iToolType < TOOL_CREATE)
            {
                m_iToolType = TOOL_SELECT;
            }
        }

        /// <summary>
        /// Swaps the shown frame for the next one, wrapping around; with three frames, index 2 goes
        /// to 0. PrevFrame mirrors this, wrapping 0 to the last index.
        /// </summary>
        public void NextFrame()
        {
            m_scene.EraseShape(m_frameBoxes[m_iFrame], false);
            ++m_iFrame;
            if (m_iFrame >= m_frameBoxes.Count)
            {
                m_iFrame = 0;
            }
            m_scene.AddShape(m_frameBoxes[m_iFrame], false);
            UpdateFrameData();
        }

        public void PrevFrame()
        {
            m_scene.EraseShape(m_frameBoxes[m_iFrame], false);
            --m_iFrame;
            if (m_iFrame < 0)
            {
                m_iFrame = m_frameBoxes.Count - 1;
            }
            m_scene.AddShape(m_frameBoxes[m_iFrame], false);
            UpdateFrameData();
        }

        /// <summary>
        /// Inserts a full-grid copy of the current frame at the current index and steps forward, so
        /// the copy sits before the original and editing continues on the original. Example: frames
        /// [A] at index 0 become [copy, A] at index 1, shown as Frame: 2 of 2. The scene is then
        /// unpaused.
        /// </summary>
        public void AddFrame()
        {
            m_scene.EraseShape(m_frameBoxes[m_iFrame], false);

            m_frameBoxes.Insert(m_iFrame, m_frameBoxes[m_iFrame].ExtractShape(Vector3.Zero, new Vector3(PROP_DIM, PROP_DIM, PROP_DIM)));


            m_iFrame++;
            m_scene.AddShape(m_frameBoxes[m_iFrame], false);
            UpdateFrameData();
            m_scene.Unpause();
        }

        /// <summary>
        /// Appends a new empty frame and, when frame is given, copies its cells centered on X and Z
        /// and resting on Y 0, setting filled cells and clearing empty ones. Example: XDim 10 gives
        /// an X offset of 32 - 5 = 27, so cells land on 27 to 36; integer division puts an odd XDim
        /// 9 at 28 to 36. The active frame does not change and is re-added to the scene.
        /// </summary>
        public void AddFrame(ShapeHoldingBigBox frame)
        {
            m_scene.EraseShape(m_frameBoxes[m_iFrame], false);
            m_frameBoxes.Add(new ShapeHoldingBigBox(PROP_DIM, PROP_DIM, PROP_DIM));

            if (frame != null)
            {
                Vector3 v = new Vector3(PROP_DIM/2 - frame.XDim/2, 0, PROP_DIM/2 - frame.ZDim/2);
                for (int x = 0; x < frame.XDim; x++)
                {
                    for (int y = 0; y < frame.YDim; y++)
                    {
                        for (int z = 0; z < frame.ZDim; z++)
                        {
                            Nullable<byte> type = frame.GetBlockType(x, y, z);
                            Nullable<Color> color = frame.GetBlockColor(x, y, z);

                            if (type != null)
                            {
                                m_frameBoxes.Last().SetBlock((int)Math.Round(v.X + x), (int)Math.Round(v.Y + y), (int)Math.Round(v.Z + z), (byte)type, (Color)color);
                            }
                            else
                            {
                                m_frameBoxes.Last().ClearBlock((int)Math.Round(v.X + x), (int)Math.Round(v.Y + y), (int)Math.Round(v.Z + z));
                            }
                        }
                    }
                }
            }

            m_scene.AddShape(m_frameBoxes[m_iFrame], false);
            UpdateFrameData();
        }

        /// <summary>
        /// Drops the current frame and shows the one that takes its index, wrapping to 0 when the
        /// last frame was removed: [A, B, C] at index 2 becomes [A, B] at index 0. A sole frame is
        /// emptied instead of removed, so at least one frame always remains.
        /// </summary>
        public void RemoveFrame()
        {
            if (m_frameBoxes.Count > 1)
            {
                m_scene.EraseShape(m_frameBoxes[m_iFrame], false);
                m_frameBoxes.RemoveAt(m_iFrame);
                if (m_iFrame >= m_frameBoxes.Count)
                {
                    m_iFrame = 0;
                }
                m_scene.AddShape(m_frameBoxes[m_iFrame], false);
            }
            else
            {
                m_frameBoxes[0].Clear();
            }
            UpdateFrameData();
            m_scene.UpdateShape(m_frameBoxes[m_iFrame], false);
            m_scene.Unpause();
        }

        /// <summary>
        /// Truncates the speed to two decimals rather than rounding, so 0.256 shows as 0.25. The
        /// frame number is shown one-based.
        /// </summary>
        public void UpdateFrameData()
        {
            float disp = ((int)(m_frameSpeed * 100)) / 100.0f;
            m_frameData = "Frame: " + (m_iFrame + 1) + " of " + m_frameBoxes.Count + "         Frame Speed: " + disp;
        }
    }
}
