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

        /// <summary>The prompt manager with its dice prompt, the holder prompts go under, and the encyclopedia prefabs.</summary>
        public static GameObject Prompts()
        {
            GameObject holder = new GameObject("MessagePromptHolder", typeof(RectTransform)) { tag = "MessagePromptHolder" };
            NotesViews.Build<PromptManager>("PromptManager", p => p.dicePromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/DicePrompt"));
            NotesViews.Build<GameObjectReference>("GameObjectReference", r => NotesViews.SetSceneReferences(r));
            return holder;
        }

        public static DiceRoller Dice()
        {
            return NotesViews.Build<DiceRoller>("DiceRoller").GetComponent<DiceRoller>();
        }
    }
}
