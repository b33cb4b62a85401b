/*
 * A two-level menu for choosing a saved prop to add to a SceneEditor. In folder mode it lists
 * SaveManager.Folders with their creation times, then a "Sample Models" entry and a Cancel entry.
 * Activating a row creates a file-mode instance of this class whose folder index is the selected
 * row. In file mode it lists that folder's saved props, or the files in the "Sample Props"
 * directory when the index is past the saved folders. Choosing a file goes through a
 * LoadingTextScreen and then RealLoad, which pops two screens and hands the chosen name to
 * SceneEditor.AddPropInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using PixelAnimator3d;

namespace Screens
{
    public class LoadSceneProp : Screen
    {
        List<MenuSelectionItem> m_iconImageButtons;
        /// <summary>
        /// Index of the highlighted row. In file mode RealLoad also uses it as the index into the
        /// file list, which matches because rows are built in list order.
        /// </summary>
        int m_iIndex;
        bool m_bSelectingFolder;
        /// <summary>
        /// Folder index chosen on the previous level. A value equal to or greater than
        /// SaveManager.PropFiles.Count selects the sample props.
        /// </summary>
        int m_iFolderIndex;
        SceneEditor m_screen;
        BackdropCubes m_cubes;
        SpriteInstance m_bg;
        public LoadSceneProp(bool selFolder, int folderSelected, SceneEditor screen, BackdropCubes cubes)
            : base(false, false, false)
        {
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 100.0f);
            m_bg.SurfaceScale = new Vector2(850.0f, 800.0f);
            m_bg.FlatColor = true;

            m_cubes = cubes;
            m_screen = screen;
            m_iFolderIndex = folderSelected;
            m_iconImageButtons = new List<MenuSelectionItem>();

            m_iIndex = 0;

            List<string> names;
            m_bSelectingFolder = selFolder;
            if (selFolder)
            {
                names = SaveManager.Folders;
            }
            else
            {
                // A folder index past the saved folders means the sample set. Its names come from
                // the directory listing, with the "Sample Props\" prefix cut off each path.
                if (folderSelected >= SaveManager.PropFiles.Count)
                {
                    names = new List<string>();
                    string[] files = System.IO.Directory.GetFiles("Sample Props");
                    for (int i = 0; i < files.Length; i++)
                    {
                        names.Add(files[i].Substring("Sample Props\\".Length));
                    }
                }
                else
                {
                    names = SaveManager.PropFiles[folderSelected];
                }
            }

            for (int i = 0; i < names.Count; i++)
            {
                List<string> words = new List<string>();
                words.Add(names[i]);
                SpriteInstance image;
                if (selFolder)
                {
                    image = TextureContainer.GetSprite("images/foldericon", Vector2.Zero, 1000);
                    // FolderCreationTime is read by the same index as Folders, so the two lists
                    // must stay in the same order and length.
                    words.Add("Created: " + SaveManager.FolderCreationTime[i].ToString());
                }
                else
                {
                    image = TextureContainer.GetSprite("images/propicon", Vector2.Zero, 1000);
                    // Sample files get no timestamp line because they have no entry in
                    // PropFileModTimes.
                    if (folderSelected < SaveManager.PropFiles.Count)
                    {
                        words.Add("Last Changed: " + SaveManager.PropFileModTimes[folderSelected][i].ToString());
                    }
                }
                image.FlatColor = true;
                m_iconImageButtons.Add(new ImageDescriptionItem(image, words, new MenuAction(Load)));
            }
            // Appended after every saved folder, so its index equals names.Count. RealLoad
            // passes that index on, and it reads as the sample set.
            if (selFolder)
            {
                List<string> words = new List<string>();
                words.Add("Sample Models");
                SpriteInstance image = TextureContainer.GetSprite("images/foldericon", Vector2.Zero, 1000);
                image.FlatColor = true;
                m_iconImageButtons.Add(new ImageDescriptionItem(image, words, new MenuAction(Load)));
            }
            // Cancel is always added last, so the list is never empty and item 0 always exists for
            // the highlight and the scroll height in Draw.
            m_iconImageButtons.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));
            m_iconImageButtons[0].IsActivated = true;
        }

        public void Return()
        {
            if (m_bSelectingFolder)
            {
                // Only the folder level restores the backdrop state. Cancelling at the file level
                // pops back to the folder list.
                m_cubes.RestoreState();
            }
            ScreenStorage.PopScreen("");
        }

        public void Load()
        {
            if (m_bSelectingFolder)
            {
                RealLoad();
            }
            else
            {
                // File loads are deferred through a LoadingTextScreen that is given RealLoad as
                // its action. Folder selection runs immediately because it only builds the next
                // menu.
                new LoadingTextScreen(m_cubes, new MenuAction(RealLoad), "Loading");
            }
        }

        public void RealLoad()
        {
            if (m_bSelectingFolder)
            {
                // The selected row index becomes the folder index of the next screen. Picking
                // "Sample Models" passes SaveManager.Folders.Count.
                new LoadSceneProp(false, m_iIndex, m_screen, m_cubes);
            }
            else
            {
                // The two pops remove two screens from the stack before the prop is added to the
                // editor.
                m_cubes.RestoreState();
                ScreenStorage.PopScreen("");
                ScreenStorage.PopScreen("");
                if (m_iFolderIndex < SaveManager.PropFiles.Count)
                {
                    m_screen.AddPropInstance(SaveManager.PropFiles[m_iFolderIndex][m_iIndex], m_iFolderIndex, true);
                }
                else
                {
                    // Sample props have no SaveManager list, so the name is read back from the row
                    // itself, whose first text line was set to the file name when it was built.
                    // The row cast holds because every sample row is an ImageDescriptionItem.
                    m_screen.AddPropInstance(((ImageDescriptionItem)m_iconImageButtons[m_iIndex]).Text[0], m_iFolderIndex, true);
                }
            }
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            m_cubes.Draw(gameTime);

            Vector2 drawPos = SceneRenderer.GetCameraPosition() + new Vector2(0.0f, -200.0f);
            // The list scrolls to keep the highlight on the third row, using item 0's height for
            // every row. With a height of 100, index 0 gives min(0, 200) = 0 (no scroll), and
            // index 5 gives min(0, -300) = -300.
            drawPos += new Vector2(0.0f, Math.Min(0.0f, -((float)(m_iIndex - 2)) * m_iconImageButtons[0].Size.Y));
            for (int i = 0; i < m_iconImageButtons.Count; i++)
            {
                m_iconImageButtons[i].Draw(gameTime, drawPos);
                // Each row advances by its own height, so rows of different heights can drift from
                // the scroll offset above.
                drawPos += new Vector2(0.0f, m_iconImageButtons[i].Size.Y);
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

        public override void HandleInput(TimeTracker gameTime)
        {
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex)  || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                this.Return();
            }
            else if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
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

            // This check is separate from the navigation chain, so a move and an activation in the
            // same call act on the newly highlighted row.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                m_iconImageButtons[m_iIndex].ActivationAction.Invoke();
            }
        }
    }
}
