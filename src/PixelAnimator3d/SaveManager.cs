/*
 * Stores the app's settings, its prop folders with their props, and its list of scenes in isolated
 * storage. Each of these is kept in its own versioned binary index file, and the class also hands
 * out readers and writers for the scene and prop files themselves. InitLoad must run first: it
 * opens the store into m_file, resets every list to empty, and then loads whichever index files
 * exist. Folder data lives in four parallel lists and scene data in another four, where entry i in
 * each list describes the same item. Every method that changes them edits all of its lists
 * together and then rewrites the index file. The newest or most recently updated entry is kept at
 * index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;

namespace PixelAnimator3d
{
	public static class SaveManager
	{
		/// <summary>
		/// These are the names of the three index files in the root of the store; the individual
		/// scenes and props are stored in subdirectories.
		/// </summary>
		const string SettingsFile="Pixel3dSettings";
		const string SceneSavesList = "Pixel3dSceneSaves";
		const string PropSavesList="Pixel3dPropSaves";

        /// <summary>
        /// This count goes up on each NewFolder, goes down nowhere in this class, and is saved and
        /// restored with the prop index.
        /// </summary>
        public static int TotalFolderIndexes = 0;
        /// <summary>
        /// Folders[i] lines up with FolderCreationTime[i], PropFiles[i] and PropFileModTimes[i]. A
        /// folder's number is its current position in this list.
        /// </summary>
        public static List<string> Folders = null;
        public static List<DateTime> FolderCreationTime = null;

        public static int TotalPropIndexes = 0;
        /// <summary>
        /// PropFiles holds one list of prop names for each folder, and PropFileModTimes has the
        /// same shape.
        /// </summary>
        public static List<List<string>> PropFiles;
        public static List<List<DateTime>> PropFileModTimes = null;

        /// <summary>
        /// Like the folder count, this only grows, through NewScene, and it is persisted in the
        /// scene index.
        /// </summary>
        public static int TotalSceneIndexes = 0;
        /// <summary>
        /// SceneNames, SceneModTimers, SceneShared and SceneRunTime are parallel lists, indexed the
        /// same way.
        /// </summary>
        public static List<string> SceneNames = null;
        public static List<DateTime> SceneModTimers = null;
        public static List<bool> SceneShared = null;
        public static List<int> SceneRunTime = null;

        public static float CamSensitivity
        {
            get;
            set;
        }

        public static float ModifiedSensitivity
        {
            get
            {
                // This maps the stored sensitivity onto a usable range. The default of 0.2 gives
                // 1.0, and a value of 1 gives 2.6.
                return .6f + 2 * CamSensitivity;
            }
        }
        public static bool InvertYAxis
        {
            get;
            set;
        }
        public static bool BuildMusic
        {
            get;
            set;
        }

        /// <summary>
        /// InitLoad sets this store and every later read, write or delete goes through it. Any
        /// method that uses it before InitLoad runs fails with a NullReferenceException.
        /// </summary>
        static IsolatedStorageFile m_file;

        /// <summary>
        /// LoadSettings raises this flag when the settings file is older than version 2, and
        /// InitLoad then wipes the whole store.
        /// </summary>
        static bool m_bClearAll;

        public static void InitLoad()
        {
            m_file = IsolatedStorageFile.GetUserStoreForApplication();
            // Defaults are set before anything is read because the Load methods append to these
            // lists. A missing index file then leaves the lists empty and the settings at their
            // defaults.
            SetDefaultProperties();

            BinaryReader reader = null;

            if (m_file.FileExists(SettingsFile))
            {
                m_bClearAll = false;
                reader = new BinaryReader(m_file.OpenFile(SettingsFile, FileMode.Open, FileAccess.Read));
                LoadSettings(reader);
                reader.Close();
                if (m_bClearAll)
                {
                    // Removing the store deletes every file in it, including scenes and props. A
                    // fresh store is then opened, so the prop and scene index checks below find
                    // nothing and those lists stay empty. The settings values just read stay in
                    // memory.
                    m_file.Remove();
                    m_bClearAll = false;
                    m_file = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
                }
            }

            if (m_file.FileExists(PropSavesList))
            {
                reader = new BinaryReader(m_file.OpenFile(PropSavesList, FileMode.Open, FileAccess.Read));
                LoadProps(reader);
                reader.Close();
            }

			if(m_file.FileExists(SceneSavesList))
			{
				reader=new BinaryReader(m_file.OpenFile(SceneSavesList,FileMode.Open,FileAccess.Read));
				LoadScenes(reader);
				reader.Close();
			}
        }


        static void SetDefaultProperties()
        {
            TotalFolderIndexes = 0;
            TotalPropIndexes = 0;
            TotalSceneIndexes = 0;
            Folders = new List<string>();
            FolderCreationTime = new List<DateTime>();
            PropFiles = new List<List<string>>();
            PropFileModTimes = new List<List<DateTime>>();
            SceneModTimers = new List<DateTime>();
            SceneNames = new List<string>();
            SceneShared = new List<bool>();
            SceneRunTime = new List<int>();

            CamSensitivity = .2f;
            InvertYAxis = true;
            BuildMusic = true;
        }
		

		static void LoadSettings(BinaryReader reader)
		{
            // The layout is an int version, a bool for InvertYAxis, and a float for
            // CamSensitivity. BuildMusic follows only in version 1 and later, so version 0 keeps
            // the default of true.
            int version = reader.ReadInt32();
            if (version < 2)
            {
                m_bClearAll = true;
            }

			InvertYAxis=reader.ReadBoolean();
            CamSensitivity=reader.ReadSingle();
            if (version > 0)
            {
                BuildMusic=reader.ReadBoolean();
            }
		}

		/// <summary>
		/// This opens its own store rather than using m_file, so it does not depend on InitLoad. It
		/// writes the fields in the same order LoadSettings reads them, with version 2 so that the
		/// next load does not wipe the store.
		/// </summary>
		public static void SaveSetting()
		{
            using IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
			BinaryWriter writer=new BinaryWriter(file.OpenFile(SettingsFile,FileMode.OpenOrCreate,FileAccess.Write));
			
            //Write Version Number
            writer.Write(2);

			writer.Write(InvertYAxis);
            writer.Write(CamSensitivity);
            writer.Write(BuildMusic);
			writer.Close();
		}

        static void LoadProps(BinaryReader reader)
        {
            // The prop index layout is: version, folder counter, folder count, then the folder
            // records, then the prop counter, prop count, and prop records.
            int savesListVersion = reader.ReadInt32();

            TotalFolderIndexes = reader.ReadInt32();
            int totalFolders = reader.ReadInt32();
            for (int i = 0; i < totalFolders; i++)
            {
                Folders.Add(reader.ReadString());
                // Dates are stored as six ints from year down to second, so anything below one
                // second is lost on reload.
                int year = reader.ReadInt32();
                int month = reader.ReadInt32();
                int day = reader.ReadInt32();
                int hour = reader.ReadInt32();
                int min = reader.ReadInt32();
                int sec = reader.ReadInt32();
                DateTime time = new DateTime(year, month, day, hour, min, sec);
                FolderCreationTime.Add(time);
                // Each folder starts with empty prop lists so that the prop records below can be
                // filed under it by index.
                PropFiles.Add(new List<string>());
                PropFileModTimes.Add(new List<DateTime>());
            }

            TotalPropIndexes = reader.ReadInt32();
            int totalProps = reader.ReadInt32();

            for (int i = 0; i < totalProps; i++)
            {
                // This folder index points into the folder order just read. Props are appended in
                // file order, so each folder keeps the order in which its props were saved.
                int folderInd = reader.ReadInt32();
                PropFiles[folderInd].Add(reader.ReadString());
                int year = reader.ReadInt32();
                int month = reader.ReadInt32();
                int day = reader.ReadInt32();
                int hour = reader.ReadInt32();
                int min = reader.ReadInt32();
                int sec = reader.ReadInt32();
                DateTime time = new DateTime(year, month, day, hour, min, sec);
                PropFileModTimes[folderInd].Add(time);
            }
        }

        /// <summary>
        /// This rewrites the whole prop index through m_file, in exactly the layout LoadProps
        /// expects.
        /// </summary>
        public static void SavePropList()
        {
            BinaryWriter writer = new BinaryWriter(m_file.OpenFile(PropSavesList, FileMode.OpenOrCreate, FileAccess.Write));

            //Save Version Number
            writer.Write(0);

            writer.Write(TotalFolderIndexes);
            writer.Write(Folders.Count);
            for (int i = 0; i < Folders.Count; i++)
            {
                writer.Write(Folders[i]);
                writer.Write(FolderCreationTime[i].Year);
                writer.Write(FolderCreationTime[i].Month);
                writer.Write(FolderCreationTime[i].Day);
                writer.Write(FolderCreationTime[i].Hour);
                writer.Write(FolderCreationTime[i].Minute);
                writer.Write(FolderCreationTime[i].Second);
            }

            writer.Write(TotalPropIndexes);
            // The reader needs the total before any record, so the props are counted first. Two
            // folders holding 2 and 3 props give 5.
            int totalProps = 0;
            for (int i = 0; i < PropFiles.Count; i++)
            {
                for (int j = 0; j < PropFiles[i].Count; j++)
                {
                    totalProps++;
                }
            }
            writer.Write(totalProps);
            for (int i = 0; i < PropFiles.Count; i++)
            {
                for (int j = 0; j < PropFiles[i].Count; j++)
                {
                    // Every prop record carries its folder's current position. This stays valid on
                    // reload because the folders are written and read in the same order.
                    writer.Write(i);
                    writer.Write(PropFiles[i][j]);
                    writer.Write(PropFileModTimes[i][j].Year);
                    writer.Write(PropFileModTimes[i][j].Month);
                    writer.Write(PropFileModTimes[i][j].Day);
                    writer.Write(PropFileModTimes[i][j].Hour);
                    writer.Write(PropFileModTimes[i][j].Minute);
                    writer.Write(PropFileModTimes[i][j].Second);
                }
            }
            writer.Close();
        }

        /// <summary>
        /// The name must already be in that folder: IndexOf returns -1 for an unknown name and
        /// RemoveAt(-1) throws ArgumentOutOfRangeException. The prop is moved to the front with the
        /// current time.
        /// </summary>
        public static void UpdateProp(string filename, int folderNum)
        {
            int index =PropFiles[folderNum].IndexOf(filename);
            PropFiles[folderNum].RemoveAt(index);
            PropFileModTimes[folderNum].RemoveAt(index);

            //Pushes it to the front
            PropFiles[folderNum].Insert(0, filename);
            PropFileModTimes[folderNum].Insert(0, DateTime.Now);

            SavePropList();
        }

        public static void NewFolder(string folderName)
        {
            // Inserting at 0 moves every existing folder up one position, so any folder number a
            // caller is holding now points to a different folder.
            Folders.Insert(0,folderName);
            FolderCreationTime.Insert(0,DateTime.Now);
            PropFiles.Insert(0,new List<string>());
            PropFileModTimes.Insert(0,new List<DateTime>());
            TotalFolderIndexes++;

            SavePropList();
        }

        public static bool IsFolderEmpty(string folderName)
        {
            // An unknown name gives index -1, and the list indexer then throws
            // ArgumentOutOfRangeException.
            return PropFiles[Folders.IndexOf(folderName)].Count == 0;
        }
        /// <summary>
        /// This removes the folder from the four lists and saves the index. It does not delete any
        /// prop files under props/.
        /// </summary>
        public static void DeleteFolder(string folderName)
        {
            int ind = Folders.IndexOf(folderName);
            Folders.RemoveAt(ind);
            FolderCreationTime.RemoveAt(ind);
            PropFiles.RemoveAt(ind);
            PropFileModTimes.RemoveAt(ind);

            SavePropList();
        }

        /// <summary>
        /// This adds the prop at the front of the folder without checking for duplicate names;
        /// IsValidProp checks whether the file already exists.
        /// </summary>
        public static void NewProp(string filename, int folderNum)
        {
            PropFiles[folderNum].Insert(0,filename);
            PropFileModTimes[folderNum].Insert(0,DateTime.Now);
            TotalPropIndexes++;
            SavePropList();
        }
        public static void DeleteProp(string filename, int folderNum)
        {
            int index = PropFiles[folderNum].IndexOf(filename);
            PropFiles[folderNum].RemoveAt(index);
            PropFileModTimes[folderNum].RemoveAt(index);
            SavePropList();

            // The path is built from Folders[folderNum], which is still present because only the
            // prop entry was removed.
            m_file.DeleteFile(GeneratePropFilePath(Folders[folderNum], filename));
        }

		/// <summary>
		/// The layout is version, scene counter, scene count, then for each scene its name, run
		/// time, shared flag and the six date ints.
		/// </summary>
		static void LoadScenes(BinaryReader reader)
		{
			//Read Save Version Number
			int savesListVersion=reader.ReadInt32();
			
			TotalSceneIndexes=reader.ReadInt32();
			int totalScenes=reader.ReadInt32();

			for(int i=0;i<totalScenes;i++)
			{
				SceneNames.Add(reader.ReadString());
				SceneRunTime.Add(reader.ReadInt32());
				SceneShared.Add(reader.ReadBoolean());

				int year=reader.ReadInt32();
				int month=reader.ReadInt32();
				int day=reader.ReadInt32();
				int hour=reader.ReadInt32();
				int min=reader.ReadInt32();
				int sec=reader.ReadInt32();
				DateTime time=new DateTime(year,month,day,hour,min,sec);

				SceneModTimers.Add(time);
			}
		}

		/// <summary>
		/// This rewrites the whole scene index through m_file, field by field in the order
		/// LoadScenes reads it.
		/// </summary>
		public static void SaveSceneList()
		{
			BinaryWriter writer=new BinaryWriter(m_file.OpenFile(SceneSavesList,FileMode.OpenOrCreate,FileAccess.Write));
			
			//Write Save Version Number
			writer.Write(0);
			
			writer.Write(TotalSceneIndexes);
			writer.Write(SceneNames.Count);
			for(int i=0;i<SceneNames.Count;i++)
			{
				writer.Write(SceneNames[i]);
				writer.Write(SceneRunTime[i]);
				writer.Write(SceneShared[i]);

				writer.Write(SceneModTimers[i].Year);
				writer.Write(SceneModTimers[i].Month);
				writer.Write(SceneModTimers[i].Day);
				writer.Write(SceneModTimers[i].Hour);
				writer.Write(SceneModTimers[i].Minute);
				writer.Write(SceneModTimers[i].Second);
			}
			
			writer.Close();
		}

		/// <summary>
		/// The scene must already be listed, for the same IndexOf and RemoveAt reason as
		/// UpdateProp. Its entries in all four lists move to the front with the new values and the
		/// current time.
		/// </summary>
		public static void UpdateScene(string sceneName,int newRunTime, bool isShared)
		{
			int index=SceneNames.IndexOf(sceneName);
			SceneNames.RemoveAt(index);
			SceneRunTime.RemoveAt(index);
			SceneShared.RemoveAt(index);
			SceneModTimers.RemoveAt(index);

			//Pushes it to the front
			SceneNames.Insert(0,sceneName);
			SceneRunTime.Insert(0,newRunTime);
			SceneShared.Insert(0,isShared);
			SceneModTimers.Insert(0,DateTime.Now);

			SaveSceneList();
		}

		/// <summary>
		/// The new scene goes to the front of all four parallel lists, and the index file is saved
		/// straight away.
		/// </summary>
		public static void NewScene(string sceneName,int newRunTime, bool isShared)
		{
			SceneNames.Insert(0,sceneName);
			SceneRunTime.Insert(0,newRunTime);
			SceneShared.Insert(0,isShared);
			SceneModTimers.Insert(0,DateTime.Now);
			TotalSceneIndexes++;
			SaveSceneList();
		}

		public static void DeleteScene(string sceneName)
		{
			int index=SceneNames.IndexOf(sceneName);
			SceneNames.RemoveAt(index);
			SceneRunTime.RemoveAt(index);
			SceneShared.RemoveAt(index);
			SceneModTimers.RemoveAt(index);
			// The scene file is deleted before the index is saved, so the index is rewritten only
			// after that delete returns.
			m_file.DeleteFile(GenerateSceneFilePath(sceneName));
			SaveSceneList();
		}

        /// <summary>
        /// The caller owns the returned reader and must close it; the file must already exist
        /// because it is opened with FileMode.Open.
        /// </summary>
        public static BinaryReader GetSceneReader(string sceneName)
        {
            return new BinaryReader(m_file.OpenFile(GenerateSceneFilePath(sceneName), FileMode.Open, FileAccess.Read));
        }
        public static BinaryWriter GetSceneWriter(string sceneName)
        {
            // The scenes directory is created on first use, before a file is opened inside it.
            if (!m_file.DirectoryExists("scenes"))
            {
                m_file.CreateDirectory("scenes");
            }
            return new BinaryWriter(m_file.OpenFile(GenerateSceneFilePath(sceneName), FileMode.OpenOrCreate, FileAccess.Write));
        }

        public static BinaryReader GetPropReader(string propName, int folder)
        {
            return new BinaryReader(m_file.OpenFile(GeneratePropFilePath(Folders[folder], propName),FileMode.Open,FileAccess.Read));
        }
		
		/// <summary>
		/// The generator takes the folder before the file name, which is why folderName comes
		/// before propName here. Building the path also creates its directories.
		/// </summary>
		public static BinaryReader GetDownloadedPropReader(string sendertag, string sceneName, string propName, string folderName)
        {
            return new BinaryReader(m_file.OpenFile(GenerateDownloadedPropFilePath(sendertag, sceneName, folderName, propName), FileMode.Open, FileAccess.Read));
        }
        /// <summary>
        /// These two open any path in the store as given, with the same modes as the scene and prop
        /// versions.
        /// </summary>
        public static BinaryReader GetBinaryReader(string filename)
        {
            return new BinaryReader(m_file.OpenFile(filename, FileMode.Open, FileAccess.Read));
        }
        public static BinaryWriter GetBinaryWriter(string filename)
        {
            return new BinaryWriter(m_file.OpenFile(filename, FileMode.OpenOrCreate, FileAccess.Write));
        }

        public static BinaryWriter GetPropWriter(string propName, int folder)
        {
            // The flat props directory is created on first use; each prop file sits directly
            // inside it.
            if (!m_file.DirectoryExists("props"))
            {
                m_file.CreateDirectory("props");
            }
            return new BinaryWriter(m_file.OpenFile(GeneratePropFilePath(Folders[folder], propName), FileMode.OpenOrCreate, FileAccess.Write));
        }

        public static string GenerateSceneFilePath(string sceneName)
        {
            return  "scenes/" + sceneName;
        }

        /// <summary>
        /// The folder is given by its current position in Folders.
        /// </summary>
        public static string GeneratePropFilePath(int folder, string filename)
        {
            return GeneratePropFilePath(Folders[folder], filename);
        }

        public static string GenerateDownloadedPropFilePath(string sendertag, string sceneName,string folder, string filename)
        {
            //Make sure the directories exist
            if (!m_file.DirectoryExists("Downloaded Props"))
            {
                m_file.CreateDirectory("Downloaded Props");
            }
            if (!m_file.DirectoryExists("Downloaded Props/" + sceneName))
            {
                m_file.CreateDirectory("Downloaded Props/" + sceneName);
            }
            if (!m_file.DirectoryExists("Downloaded Props/" + sceneName + "/" + sendertag))
            {
                m_file.CreateDirectory("Downloaded Props/" + sceneName + "/" + sendertag);
            }
			
			return "Downloaded Props/" + sceneName + "/" + sendertag + "/" +folder + "-" + filename;
        }

        public static string GenerateDownloadedScenesFilePath(string sendertag, string filename)
        {
            if (!m_file.DirectoryExists("Downloaded Scenes"))
            {
                m_file.CreateDirectory("Downloaded Scenes");
            }
            if (!m_file.DirectoryExists("Downloaded Scenes/" + sendertag))
            {
                m_file.CreateDirectory("Downloaded Scenes/" + sendertag);
            }
            return "Downloaded Scenes/" + sendertag +"/"+ filename;
        }

        /// <summary>
        /// This deletes the downloaded scene file, then every prop file from that sender for that
        /// scene, then the sender's directory. The scene's props directory goes too once no other
        /// sender directories are left in it. Files are deleted first because a directory must be
        /// empty before it can be deleted.
        /// </summary>
        public static void RemoveDownloadedScene(string senderName, string sceneName)
        {
            //Remove Scene
            if (m_file.FileExists(GenerateDownloadedScenesFilePath(senderName, sceneName)))
            {
                m_file.DeleteFile(GenerateDownloadedScenesFilePath(senderName, sceneName));
            }

            if (m_file.DirectoryExists("Downloaded Props") && m_file.DirectoryExists("Downloaded Props/" + sceneName) &&
                m_file.DirectoryExists("Downloaded Props/" + sceneName + "/" + senderName))
            {
                // GetFileNames returns bare names, so the directory prefix is added back before
                // each delete.
                string[] props = m_file.GetFileNames("Downloaded Props/"+sceneName+"/"+senderName+"/*");

                for (int i = 0; i < props.Length; i++)
                {
                    m_file.DeleteFile("Downloaded Props/" + sceneName + "/" + senderName + "/" + props[i]);
                }

                m_file.DeleteDirectory("Downloaded Props/" + sceneName + "/" + senderName);

                if (m_file.GetDirectoryNames("Downloaded Props/" + sceneName + "/*").Length == 0)
                {
                    m_file.DeleteDirectory("Downloaded Props/" + sceneName);
                }
            }
        }


        /// <summary>
        /// This returns a full store-relative path for every file in every sender directory. If
        /// nothing has been downloaded yet the list is empty.
        /// </summary>
        public static List<string> GetDownloadedScenes()
        {
            List<string> downloadedScenes = new List<string>();
            if (m_file.DirectoryExists("Downloaded Scenes"))
            {
                string[] senders = m_file.GetDirectoryNames("Downloaded Scenes/*");
                for (int i = 0; i < senders.Length; i++)
                {
                    string[] scenes = m_file.GetFileNames("Downloaded Scenes/" + senders[i] + "/*");
                    for (int j = 0; j < scenes.Length; j++)
                    {
                        downloadedScenes.Add("Downloaded Scenes/" + senders[i] + "/" + scenes[j]);
                    }
                }
            }
            return downloadedScenes;
        }
        /// <summary>
        /// All props share one flat directory, so folder "trees" and file "oak" give
        /// "props/trees-oak".
        /// </summary>
        public static string GeneratePropFilePath(string folderName, string filename)
        {
            return "props/"+ folderName+"-"+filename;
        }

        /// <summary>
        /// "Valid" means the name is free, so this returns true when no file exists yet at that
        /// prop's path.
        /// </summary>
        public static bool IsValidProp(string propName, int folderInd)
        {
            return !m_file.FileExists(GeneratePropFilePath(folderInd, propName));
        }

        public static bool IsValidDownloadedProp(string sendertag, string sceneName, string propName,string folder)
        {
            return !m_file.FileExists(GenerateDownloadedPropFilePath(sendertag, sceneName,folder, propName));
        }
        public static bool IsValidScene(string sceneName)
        {
            return !m_file.FileExists(GenerateSceneFilePath(sceneName));
        }

        /// <summary>
        /// The comparison ignores case, so "Trees" is rejected if "trees" already exists.
        /// </summary>
        public static bool IsValidFolder(string folderName)
        {
            folderName = folderName.ToLowerInvariant();
            for (int i = 0; i < Folders.Count; i++)
            {
                if (Folders[i].ToLowerInvariant().Equals(folderName))
                {
                    return false;
                }
            }
            return true;
        }
	}
}
