using System;
using System.IO;
using UnityEngine;

namespace Tests.Arken.Notes
{
    /// <summary>The host's part for the notes tests: a fresh data folder and the scene objects the jobs use.</summary>
    static class NotesScene
    {
        public static string Fresh()
        {
            EngineHost.Reset();
            string dir = Path.Combine(Path.GetTempPath(), "arken-notes-" + Guid.NewGuid().ToString("N")).Replace('\\', '/') + "/";
            Directory.CreateDirectory(dir);
            Application.SetDataPath(dir + "Toolkit_Data");
            FilePathLocation.SetPaths(dir);
            ConfigFileManager.Initialize();
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
            return dir;
        }

        /// <summary>The prompt manager with the prompts the notes use, the holder dice prompts go under, the popup canvas and the encyclopedia prefabs.</summary>
        public static GameObject Prompts()
        {
            GameObject holder = new GameObject("MessagePromptHolder", typeof(RectTransform)) { tag = "MessagePromptHolder" };
            NotesViews.Build<PromptManager>("PromptManager", p =>
            {
                p.dicePromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/DicePrompt");
                p.inputPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/InputPrompt");
                p.tempPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/TempPrompt");
                p.yesNoPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/YesNoPrompt");
            });
            GameObjectReference references = new GameObject("GameObjectReference").AddComponent<GameObjectReference>();
            references.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            references.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            NotesViews.SetSceneReferences(references);
            CanvasManager.Initialize();
            return holder;
        }

        /// <summary>A world saved in its own folder under the worlds path, as loaded content.</summary>
        public static ContentItem NewWorld(string name)
        {
            string path = FilePathLocation.ReturnWorldsPath("", "") + name + "/" + name + ".rworld";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FilesManager.SaveFile(new World(name), path);
            return new ContentItem(path, FilesManager.LoadFile(path), false);
        }
    }
}
