/*
 * Lists saved folders, props or scenes as a scrollable menu, chosen by two constructor flags, and
 * opens the selected item. Folder mode adds a Sample Models entry. Choosing any folder reopens
 * this screen in prop mode for that folder, and an index past the saved folders lists the files in
 * the Sample Props directory. A Cancel entry always ends the list, so the button list is never
 * empty. m_iIndex doubles as the position in the SaveManager list the rows came from. Deletion
 * goes through a DeleteConfirm screen and finishes in OnRegainFocus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using WorldBuilder;
using Renderer3D;
using SceneComponents;
using Primitives3D;
using PixelAnimator3d;

namespace Screens
{
    public class LoadPropScreen : Screen
    {
        private List<MenuSelectionItem> m_iconImageButtons;
        private int m_iIndex;
        private GraphicsDevice device;
        /// <summary>
        /// True when listing folders; this flag takes precedence over m_bPropLoader.
        /// </summary>
        bool m_bSelectingFolder;
        /// <summary>
        /// True for prop listings; with both flags false the screen lists scenes.
        /// </summary>
        bool m_bPropLoader;
        /// <summary>
        /// Folder whose props are listed; at or past SaveManager.PropFiles.Count it selects the
        /// sample props.
        /// </summary>
        int m_iFolderIndex;
        SpriteInstance m_deleteSpr;
        string m_deleteText;
        BackdropCubes m_cubes;
        private SpriteInstance m_bg;

        public LoadPropScreen(GraphicsDevice gd, bool selFolder, bool propLoader, int folderSelected, BackdropCubes cubes)
            : base(false, false,false)
        {
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 100f);
            m_bg.SurfaceScale = new Vector2(850,800);
            m_bg.FlatColor = true;
            m_cubes = cubes;
            m_iFolderIndex = folderSelected;

            device = gd;
            m_iconImageButtons = new List<MenuSelectionItem>();
            m_iIndex = 0;
            m_bSelectingFolder = selFolder;
            m_bPropLoader = propLoader;

            List<string> fileList;
            if (selFolder)
            {
                fileList = SaveManager.Folders;
            }
            else if(propLoader)
            {
                // A folder index with no entry in PropFiles lists the sample props, read straight
                // from the Sample Props directory.
                if (folderSelected >= SaveManager.PropFiles.Count)
                {
                    fileList = new List<string>();

                    string[] files = Directory.GetFiles("Sample Props");
                    for (int i = 0; i < files.Length; i++)
                    {
                        // Strips the directory prefix that Directory.GetFiles puts on each path,
                        // so "Sample Props\tree.prop" becomes "tree.prop"; this expects a
                        // backslash separator.
                        fileList.Add( files[i].Substring("Sample Props\\".Length));
                    }

                }
                else
                {
                    fileList = SaveManager.PropFiles[folderSelected];
                }
            }
            else
            {
                fileList = SaveManager.SceneNames;
            }

            for (int i = 0; i < fileList.Count; i++)
            {
                List<string> text = new List<string>();
                text.Add( fileList[i]);

                SpriteInstance spr;
                if(selFolder)
                {
                    spr = TextureContainer.GetSprite("images/foldericon", Vector2.Zero, 1000f);
                    // Uses i as an index into FolderCreationTime, which relies on that list lining
                    // up with Folders.
                    text.Add("Created: " + SaveManager.FolderCreationTime[i].ToString());
                }
                else if(propLoader)
                {
                    spr = TextureContainer.GetSprite("images/propicon", Vector2.Zero, 1000f);
                    // Sample files get no time line, because there is no PropFileModTimes entry
                    // for them.
                    if (folderSelected < SaveManager.PropFiles.Count)
                    {
                        text.Add("Last Changed: " + SaveManager.PropFileModTimes[folderSelected][i].ToString());
                    }
                    
                }
                else
                {
                    spr = TextureContainer.GetSprite("images/sceneicon", Vector2.Zero, 1000f);
                    text.Add("Last Changed: " + SaveManager.SceneModTimers[i].ToString());
                    // The stored run time is divided by 1000 for the seconds label.
                    text.Add("Run Time:" + (SaveManager.SceneRunTime[i] / 1000) + " sec");
                }
                spr.FlatColor = true;

                m_iconImageButtons.Add(new ImageDescriptionItem(spr, text, new MenuAction(Load)));
            }

            // The Sample Models entry goes after the real folders, at index Folders.Count, and
            // RealLoad passes that index on as the folder index.
            if(selFolder)
            {
                List<string> text = new List<string>();
                text.Add("Sample Models");
                SpriteInstance spr = TextureContainer.GetSprite("images/foldericon", Vector2.Zero, 1000f);
                spr.FlatColor = true;
                m_iconImageButtons.Add(new ImageDescriptionItem(spr, text, new MenuAction(Load)));
            }
            // Cancel is always present and always last; the delete checks and the index-0
            // activation below rely on this.
            m_iconImageButtons.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));

            m_iconImageButtons[0].IsActivated = true;

            m_deleteSpr = ButtonManager.GetButton(BUTTON_TYPES.X);
            m_deleteSpr.Position = SceneRenderer.GetCameraPosition() + new Vector2(-100, 260);
            if (m_bSelectingFolder)
            {
                m_deleteText = "Delete Folder";
            }
            else
            {
                m_deleteText = "Delete File";
            }
        }

        public void Return()
        {
            ScreenStorage.PopScreen("");
            // Backing out of a prop list returns to the folder list; backing out of folders or
            // scenes returns to the main menu.
            if (m_bPropLoader && !m_bSelectingFolder)
            {
                new LoadPropScreen(device, true, true, 0, m_cubes);
            }
            else
            {
                new MenuScreen(device, m_cubes);
            }
        }

        public void Load()
        {
            // Choosing a folder only rebuilds this screen, so it skips the loading screen that
            // props and scenes go through.
            if (m_bSelectingFolder)
            {
                RealLoad();
            }
            else
            {
                new LoadingTextScreen(m_cubes, new MenuAction(RealLoad), "Loading");
            }         
        }

        public void RealLoad()
        {
            // Pops this screen before creating the next one.
            ScreenStorage.PopScreen("");
            if (m_bSelectingFolder)
            {
                new LoadPropScreen(device, false, true, m_iIndex, m_cubes);
            }
            else if (m_bPropLoader)
            {
                m_cubes.RestoreState();
                if (m_iFolderIndex < SaveManager.PropFiles.Count)
                {
                    // A real folder takes the file name from SaveManager. The sample folder takes
                    // it from the row's first text line. ComponentEditor then reads from the
                    // sample directory when the index is past SaveManager.Folders.
                    new ComponentEditor(device, SaveManager.PropFiles[m_iFolderIndex][m_iIndex], m_iFolderIndex);
                }
                else
                {
                    new ComponentEditor(device, ((ImageDescriptionItem)m_iconImageButtons[m_iIndex]).Text[0], m_iFolderIndex);
                }             
            }
            else
            {
                m_cubes.RestoreState();
                new SceneEditor(null, SaveManager.SceneNames[m_iIndex], device, null, null, null);
            }
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_cubes.Draw(gameTime);

            Vector2 offset = SceneRenderer.GetCameraPosition() + new Vector2(0, -200);
            // Once the selection passes row 1, the list scrolls up one first-item height per step;
            // rows 0 and 1 need no shift. For example, with 80-unit items and m_iIndex 4 the list
            // moves up 240. Every row is assumed to be as tall as the first item.
            offset += new Vector2(0, Math.Min(0, -(m_iIndex - 1) * m_iconImageButtons[0].Size.Y));
            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Draw(gameTime, offset);
                offset += new Vector2(0, m_iconImageButtons[i].Size.Y);
            }

            // The delete hint shows on the same rows that an X press accepts: never on Cancel or
            // Sample Models, never in the sample prop folder, and for folders only when the folder
            // is empty.
            if (m_iIndex < m_iconImageButtons.Count - 1)
            {
                if(!m_bSelectingFolder || m_iIndex < m_iconImageButtons.Count - 2)
                {
                    if (!m_bPropLoader || m_iFolderIndex < SaveManager.Folders.Count)
                    {
                        if (!m_bSelectingFolder || SaveManager.IsFolderEmpty(SaveManager.Folders[m_iIndex]))
                        {
                            m_deleteSpr.Draw(gameTime);
                            SceneRenderer.DrawString(fonts.Normal, m_deleteText, m_deleteSpr.Position + new Vector2(20, -20), Color.Black, 1000f);
                        }
                    }
                }
                
            }

        }

        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);

            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Update(gameTime);
            }
        }

        public override void OnRegainFocus(string applicatorInfo)
        {
            // An applicatorInfo of ConfirmDelete deletes the item at m_iIndex, which is still the
            // row that was selected when X was pressed.
            if (applicatorInfo.Equals("ConfirmDelete"))
            {
                if (m_bSelectingFolder)
                {
                    // A folder that is no longer empty is left alone, and the list is not changed.
                    if (SaveManager.IsFolderEmpty(SaveManager.Folders[m_iIndex]))
                    {
                        SaveManager.DeleteFolder(SaveManager.Folders[m_iIndex]);
                    }
                    else
                    {
                        return; //disallowed
                    }
                    
                }
                else if (m_bPropLoader)
                {
                    SaveManager.DeleteProp(SaveManager.PropFiles[m_iFolderIndex][m_iIndex], m_iFolderIndex);
                }
                else
                {
                    SaveManager.DeleteScene(SaveManager.SceneNames[m_iIndex]);
                }

                // Drops the row and moves the selection to the top; Cancel can never be deleted,
                // so row 0 still exists.
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iconImageButtons.RemoveAt(m_iIndex);
                m_iIndex = 0;
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Start, B or Back all leave the same way as choosing Cancel.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                this.Return();
                return;
            }

            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                // Down and Up wrap around: moving past the last row goes to row 0, and moving
                // above row 0 goes to the last row.
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iIndex++;
                if (m_iIndex >= m_iconImageButtons.Count)
                {
                    m_iIndex = 0;
                }
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }
            else if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].IsActivated = false;
                m_iIndex--;
                if (m_iIndex < 0)
                {
                    m_iIndex = m_iconImageButtons.Count - 1;
                }
                m_iconImageButtons[m_iIndex].IsActivated = true;
            }

            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                // Runs the selected row's action, which is Load for listed items and Return for
                // Cancel.
                m_iconImageButtons[m_iIndex].ActivationAction();
            }
            // X never acts on the last row, which is Cancel.
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.X) && m_iIndex < m_iconImageButtons.Count - 1)
            {
                if (m_bSelectingFolder)
                {
                    // In folder mode the Sample Models row, second to last, is excluded as well,
                    // and only empty folders are offered for deletion.
                    if (m_iIndex < m_iconImageButtons.Count - 2)
                    {
                        if (SaveManager.IsFolderEmpty(SaveManager.Folders[m_iIndex]))
                        {
                            new DeleteConfirm(SaveManager.Folders[m_iIndex], m_cubes);
                        }
                    }
                    
                }
                else if (m_bPropLoader)
                {
                    // Sample props cannot be deleted; deletion is offered only for folders inside
                    // SaveManager.Folders.
                    if (m_iFolderIndex < SaveManager.Folders.Count)
                    {
                        new DeleteConfirm(SaveManager.PropFiles[m_iFolderIndex][m_iIndex], m_cubes);
                    }
                }
                else
                {
                    new DeleteConfirm(SaveManager.SceneNames[m_iIndex], m_cubes);
                }
            }
        }
    }
}
