/*
 * Lets the user pick where to save, in one of three modes: folders, prop files inside one folder,
 * or scenes. The menu holds a "New" entry, one entry per existing name and a final Cancel entry.
 * Choosing New opens the system keyboard through Guide; its callback validates the typed name and
 * calls Save again with that name stored in m_quickString. Existing props or scenes first go
 * through SaveOverConfirmation, and Save runs when focus comes back with "SaveOver". Picking a
 * folder opens another SaveMenu for that folder's files, and Return from that menu reopens folder
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using PixelAnimator3d;
using Renderer;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Screens
{
    public class SaveMenu : Screen
    {
        /// <summary>
        /// Index 0 is "New", indices 1 to names.Count map to names[index - 1], and the last index
        /// is Cancel.
        /// </summary>
        private List<MenuSelectionItem> m_menuItems;
        private SpriteInstance m_bg;

        /// <summary>
        /// Highlighted entry; Save and SaveOver also read it as the position in the name list plus
        /// one.
        /// </summary>
        private int m_iSelected;

        /// <summary>
        /// Checked before m_bPropLoader in every branch, so folder mode wins when both flags are
        /// true.
        /// </summary>
        private bool m_bSelectingFolder;
        /// <summary>
        /// True whenever a prop editor is passed, including in folder mode, which lets Return tell
        /// a prop flow from a scene flow.
        /// </summary>
        private bool m_bPropLoader;
        /// <summary>
        /// Folder whose prop files are listed and saved; used only in prop mode.
        /// </summary>
        private int m_iFolderIndex;
        private ComponentEditor m_propEditor;
        private SceneEditor m_sceneEditor;
        /// <summary>
        /// Name typed on the keyboard; empty means no name yet, and Save uses that to decide
        /// between opening the keyboard and creating the entry.
        /// </summary>
        private String m_quickString;

        private BackdropCubes m_cubes;

        public SaveMenu(bool selFolder, ComponentEditor propEditor, SceneEditor sceneEditor, int folderSelected, BackdropCubes cubes) : base(false, false, false)
        {
            m_cubes = cubes;
            m_quickString = "";

            m_propEditor = propEditor;
            m_sceneEditor = sceneEditor;
            m_iFolderIndex = folderSelected;

            m_bSelectingFolder = selFolder;
            // A non-null prop editor selects prop mode; with neither flag set the menu lists
            // scenes.
            m_bPropLoader = m_propEditor != null;

            m_menuItems = new List<MenuSelectionItem>();

            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 100);
            m_bg.SurfaceScale = new Vector2(850.0f,800.0f);
            m_bg.FlatColor = true;

            List<string> names;
            if(selFolder)
            {
                names = SaveManager.Folders;
            }
            else if(m_bPropLoader)
            {
                names = SaveManager.PropFiles[folderSelected];
            }
            else
            {
                names = SaveManager.SceneNames;
            }

            // Runs names.Count + 1 times so i == 0 becomes "New": three names give four entries,
            // and Cancel makes five.
            for (int i = 0; i < names.Count + 1; i++)
            {
                SpriteInstance tempSprite = null;
                if (selFolder)
                {
                    tempSprite = TextureContainer.GetSprite("images/foldericon", Vector2.Zero, 1000);
                }
                else if(m_bPropLoader)
                {
                    tempSprite = TextureContainer.GetSprite("images/propicon", Vector2.Zero, 1000);
                }
                else
                {
                    tempSprite = TextureContainer.GetSprite("images/sceneicon", Vector2.Zero, 1000);
                }

                List<string> strings = new List<string>();
                if (i == 0)
                {
                    strings.Add("New");
                }
                else
                {
                    strings.Add(names[i - 1]);
                    if (selFolder)
                    {
                        // FolderCreationTime, PropFileModTimes and the scene lists are read at i -
                        // 1, so they must line up with the name list entry for entry.
                        strings.Add("Created: " + SaveManager.FolderCreationTime[i - 1].ToString());
                    }
                    else if(m_bPropLoader)
                    {
                        strings.Add("Last Changed: " + SaveManager.PropFileModTimes[folderSelected][i - 1].ToString());
                    }
                    else
                    {
                        strings.Add("Last Changed: " + SaveManager.SceneModTimers[i - 1].ToString());
                        // The stored run time is divided by 1000 before the "sec" label is added.
                        strings.Add("Run Time:" + (SaveManager.SceneRunTime[i - 1] / 1000) + " sec");
                    }
                }
                tempSprite.FlatColor = true;

                // New entries and folders go straight to Save; existing props and scenes go
                // through SaveOver so overwriting needs confirmation.
                if (selFolder || i == 0)
                {
                    m_menuItems.Add(new ImageDescriptionItem(tempSprite, strings, new MenuAction(Save)));
                }
                else
                {
                    m_menuItems.Add(new ImageDescriptionItem(tempSprite, strings, new MenuAction(SaveOver)));
                }
            }

            m_menuItems.Add(new BasicTextMenuItem("Cancel", new MenuAction(Return)));
            m_iSelected = 0;
            // Selection starts on "New" with its highlight turned on, which HandleInput keeps in
            // step with m_iSelected.
            m_menuItems[0].IsActivated = true;
        }

        /// <summary>
        /// Runs when the keyboard closes. A valid name is kept, and Save runs with m_iSelected
        /// still 0, so it takes the create branch. An invalid name is cleared so the next New opens
        /// the keyboard again. A cancelled keyboard returns null, which fails the first check.
        /// </summary>
        void SelectedFileName(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                m_quickString = Guide.EndShowKeyboardInput(result);
                if (IsValidFileString(m_quickString, m_iFolderIndex))
                {
                    Save();
                }
                else
                {
                    m_quickString = "";
                }
            }
        }

        /// <summary>
        /// Checks run in order: length 1 to 18, then only ASCII letters, digits and spaces, then at
        /// least one non-space, then a mode-specific check in SaveManager. Each failure builds a
        /// SaveErrorScreen with its own message and returns false. For example, "My Scene 2" passes
        /// the character checks, "a_b" fails at the underscore and "   " fails the non-space check.
        /// </summary>
        public bool IsValidFileString(string s, int folderIndex)
        {
            if (s == null || s.Length == 0 || s.Length > 18)
            {
                new SaveErrorScreen("Could not save. File name\nwas either empty or too\nlong\n\nPress A to Return", m_cubes);
                return false;
            }
            // Turns true once a non-space character is seen, so a name of only spaces fails below.
            bool hasNonSpace = false;
            for (int i = 0; i < s.Length; i++)
            {
                if ((s[i] >= 'a' && s[i] <= 'z') || (s[i] >= 'A' && s[i] <= 'Z') || (s[i] >= '0' && s[i] <= '9') || s[i] == ' ')
                {
                    if (s[i] != ' ')
                    {
                        hasNonSpace = true;
                    }
                }
                else
                {
                    new SaveErrorScreen("Could not save. File names\nmay contain letters, numbers\nand spaces only\n\nPress A to Return", m_cubes);
                    return false;
                }
            }

            // Shared message for every mode when SaveManager rejects the name.
            string error = "Could not save. The file\nname you specified already exists\n\nPress A to Return";

            if (!hasNonSpace)
            {
                new SaveErrorScreen("Could not save. The file\nname you specified only has spaces\n\nPress A to Return", m_cubes);
                return false;
            }

            if (m_bSelectingFolder)
            {
                // An exact, case-sensitive match, so "sample models" is not caught here.
                if (s.Equals("Sample Models"))
                {
                    new SaveErrorScreen("Could not save. Sample Models\nis a reserved folder name\n\nPress A to Return", m_cubes);
                    return false;
                }
                if (SaveManager.IsValidFolder(s))
                {
                    return true;
                }
                else
                {
                    new SaveErrorScreen(error, m_cubes);
                    return false;
                }
            }
            else if (m_bPropLoader)
            {
                if (SaveManager.IsValidProp(s, folderIndex))
                {
                    return true;
                }
                else
                {
                    new SaveErrorScreen(error, m_cubes);
                    return false;
                }
            }
            else
            {
                if (SaveManager.IsValidScene(s))
                {
                    return true;
                }
                else
                {
                    new SaveErrorScreen(error, m_cubes);
                    return false;
                }
            }
        }

        /// <summary>
        /// Has three paths. "New" without a name opens the keyboard with a suggested name and
        /// returns. "New" with a name creates the folder, prop or scene through SaveManager. An
        /// existing entry looks up its name at m_iSelected - 1 and updates it, except folders,
        /// which are only forwarded. Once a name is known the menu pops itself and either opens the
        /// prop menu or writes the editor's data.
        /// </summary>
        public void Save()
        {
            String s;
            if (m_iSelected == 0)
            {
                if (m_quickString == "")
                {
                    if (m_bSelectingFolder)
                    {
                        // Suggests the next number, so a TotalFolderIndexes of 4 suggests
                        // "Folder5".
                        s = "Folder" + (SaveManager.TotalFolderIndexes + 1);
                    }
                    else if (m_bPropLoader)
                    {
                        s = "Prop" + (SaveManager.TotalPropIndexes + 1);
                    }
                    else
                    {
                        s = "Scene" + (SaveManager.TotalSceneIndexes + 1);
                    }

                    // Returns here; SelectedFileName calls Save again once the keyboard closes.
                    Guide.BeginShowKeyboardInput(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex), "Name", "Enter the name you'd like to use", s, new AsyncCallback(SelectedFileName), null);
                    return;
                }
                else
                {
                    s = m_quickString;
                    if (m_bSelectingFolder)
                    {
                        SaveManager.NewFolder(s);
                    }
                    else if(m_bPropLoader)
                    {
                        SaveManager.NewProp(s, m_iFolderIndex);
                    }
                    else
                    {
                        SaveManager.NewScene(s, m_sceneEditor.EndTime, true);
                    }
                }
            }
            else if (m_bSelectingFolder)
            {
                // Existing folders are not changed; the name only decides which folder the next
                // menu opens.
                s = SaveManager.Folders[m_iSelected - 1];
            }
            else if(m_bPropLoader)
            {
                s = SaveManager.PropFiles[m_iFolderIndex][m_iSelected - 1];
                SaveManager.UpdateProp(s, m_iFolderIndex);
            }
            else
            {
                s = SaveManager.SceneNames[m_iSelected - 1];
                SaveManager.UpdateScene(s, m_sceneEditor.EndTime, true);
            }

            if (m_iSelected != 0 || m_quickString != "")
            {
                if (m_bSelectingFolder)
                {
                    ScreenStorage.PopScreen("");
                    // Finds the folder's position by name, so a folder just made by NewFolder is
                    // found the same way as an existing one.
                    new SaveMenu(false, m_propEditor, m_sceneEditor, SaveManager.Folders.IndexOf(s), m_cubes);
                }
                else if(m_bPropLoader)
                {
                    ScreenStorage.PopScreen("");
                    // The backdrop is restored before the editor is named and written, for both
                    // props and scenes.
                    m_cubes.RestoreState();
                    m_propEditor.SetPropName(s, m_iFolderIndex);
                    // The editor writes itself through the writer SaveManager returns for this
                    // name and folder.
                    m_propEditor.Save(SaveManager.GetPropWriter(s, m_iFolderIndex));
                }
                else
                {
                    ScreenStorage.PopScreen("");
                    m_cubes.RestoreState();
                    m_sceneEditor.SetSceneName(s);
                    m_sceneEditor.Save(SaveManager.GetSceneWriter(s));
                }
            }
        }

        /// <summary>
        /// Pops this menu first. Prop mode reopens folder selection at folder 0 with no scene
        /// editor; the other modes restore the backdrop and end the save flow.
        /// </summary>
        public void Return()
        {
            ScreenStorage.PopScreen("");
            if (m_bPropLoader && !m_bSelectingFolder)
            {
                new SaveMenu(true, m_propEditor, null, 0, m_cubes);
            }
            else
            {
                m_cubes.RestoreState();
            }
        }

        /// <summary>
        /// Only marks intent: the confirmation screen is pushed, and the actual write happens in
        /// Save via OnRegainFocus.
        /// </summary>
        public void SaveOver()
        {
            string filename;
            if (m_bPropLoader)
            {
                filename = SaveManager.PropFiles[m_iFolderIndex][m_iSelected - 1];
            }
            else
            {
                filename = SaveManager.SceneNames[m_iSelected - 1];
            }

            new SaveOverConfirmation(filename, m_cubes);
        }

        public override void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);

            m_cubes.Draw(gameTime);

            // Items are laid out downward from 200 units above the camera. Past the third entry
            // the start moves up by the heights of entries 2 through m_iSelected - 1, so
            // m_iSelected = 4 shifts by the heights of entries 2 and 3 and keeps the selection in
            // view.
            Vector2 pos = SceneRenderer.GetCameraPosition() - new Vector2(0, 200);
            if (m_iSelected > 2)
            {
                for (int i = 2; i < m_iSelected; i++)
                {
                    pos -= new Vector2(0, m_menuItems[i].Size.Y);
                }
            }
            for (int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Draw(gameTime, pos);
                pos += new Vector2(0, m_menuItems[i].Size.Y);
            }
        }

        public override void HandleInput(TimeTracker gameTime)
        {
            // Input is ignored while the system keyboard is open, so the menu can't change under a
            // pending name entry.
            if (Guide.IsVisible)
            {
                return;
            }
            // Start, B and Back all act like Cancel.
            if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex))
            {
                Return();
                return;
            }

            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected++;
                // Moving past Cancel wraps to "New"; the up branch wraps the other way.
                if (m_iSelected >= m_menuItems.Count)
                {
                    m_iSelected = 0;
                }
                m_menuItems[m_iSelected].IsActivated = true;
                return;
            }

            if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_menuItems[m_iSelected].IsActivated = false;
                m_iSelected--;
                if (m_iSelected < 0)
                {
                    m_iSelected = m_menuItems.Count - 1;
                }
                m_menuItems[m_iSelected].IsActivated = true;
                return;
            }

            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {
                // Runs the MenuAction bound in the constructor: Save, SaveOver or Return.
                m_menuItems[m_iSelected].ActivationAction();
            }
        }

        /// <summary>
        /// Menu items and the backdrop are updated every frame, whatever is selected.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            m_cubes.Update(gameTime);
            for(int i = 0; i < m_menuItems.Count; i++)
            {
                m_menuItems[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Only the "SaveOver" info string from the confirmation leads to a save, which then
        /// overwrites the entry at m_iSelected; any other value leaves the menu as it is.
        /// </summary>
        public override void OnRegainFocus(string applicatorInfo)
        {
            if (applicatorInfo.Equals("SaveOver"))
            {
                Save();
            }
        }
    }
}
