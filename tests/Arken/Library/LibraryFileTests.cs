/*
 * Checks two small library services: settings written to the config file come back after a reload,
 * and thumbnail sizes scale an image so its longer side meets the limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>The settings file and thumbnail sizes.</summary>
    public class LibraryFileTests : LibraryFolder
    {
        public LibraryFileTests() : base("arken-libfiles")
        {
            DrasavoLibraryUpgrade.Initialize();
        }

        [Fact]
        public void SettingsAreWrittenToTheConfigFileAndReadBack()
        {
            ConfigFileManager.SetConfigVariable("ContentLibrarySize", 3);
            ConfigFileManager.SetConfigVariable("ShowHidden", true);
            ConfigFileManager.WriteConfigVariables();

            // Initialize runs after the write, so the reads below follow a reload. Missing was
            // never set, so its default x comes back.
            ConfigFileManager.Initialize();

            Assert.True(ConfigFileManager.ConfigFileExists());
            Assert.Equal(3, ConfigFileManager.GetVariable("ContentLibrarySize", 0));
            Assert.True(ConfigFileManager.GetVariable("ShowHidden", false));
            Assert.Equal("x", ConfigFileManager.GetVariable("Missing", "x"));
        }

        [Fact]
        public void ThumbnailsKeepTheAspectWithTheLongerSideAtTheLimit()
        {
            // The scale is the limit over the longer side and is kept in z: 200/2000 gives 0.1 and
            // 200×100, and 200/1000 gives 0.2 and 50×200. An image already within the limit keeps
            // its size, with z 0.
            Assert.Equal(new Vector3(200, 100, 0.1f), GenerateThumbnail.ThumbnailSize(2000, 1000, 200));
            Assert.Equal(new Vector3(50, 200, 0.2f), GenerateThumbnail.ThumbnailSize(250, 1000, 200));
            Assert.Equal(new Vector3(120, 80, 0), GenerateThumbnail.ThumbnailSize(120, 80, 200));
        }
    }
}
