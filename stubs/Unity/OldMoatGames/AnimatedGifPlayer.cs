// Stand-in for the OldMoatGames AnimatedGifPlayer (with the project's additions): keeps the GIF it was asked to load; frames are not decoded.
using System;
using UnityEngine;

namespace OldMoatGames
{
    /// <summary>
    /// The scene's player registers itself as instance on Awake. LoadGIF records the file and the
    /// content it is for; as no frames are decoded, OnFileImportComplete is not raised here.
    /// </summary>
    public class AnimatedGifPlayer : MonoBehaviour
    {
        public static AnimatedGifPlayer instance;

        /// <summary>Project addition: (original file, imported file) once a GIF import is done.</summary>
        public static event Action<string, string> OnFileImportComplete;

        string loadedPath;
        object loadedContent;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        /// <summary>Project addition: loads the GIF at path for the given content item.</summary>
        public void LoadGIF(string path, object content)
        {
            loadedPath = path;
            loadedContent = content;
        }
    }
}
