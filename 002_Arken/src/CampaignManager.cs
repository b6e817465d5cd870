/*
 * Holds, in static state, the campaigns of the selected world and the selected campaign, and loads
 * them from .rwcampaign files. Initialize creates the list the other members read, then hooks
 * world selection. Each world selection replaces the list, raises OnCampaignAdded per file and
 * then OnNewCampaignsPopulated, and then reselects the campaign name remembered in the config.
 * CreateCampaign adds, saves and announces a new campaign. SaveCurrentCampaign writes the
 * remembered name.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using UnityEngine;

public class CampaignManager
{
    static List<Campaign> campaigns;

    static Campaign selectedCampaign;
    public static event VoidEvent OnNewCampaignsPopulated;
    public static event CampaignEvent OnCampaignSelected;
    public static event CampaignEvent OnCampaignAdded;

    public static void Initialize()
    {
        campaigns = new List<Campaign>();
        selectedCampaign = null;

        // Each world keeps its own campaigns, loaded when the world is selected.
        WorldManager.OnWorldSelected -= WorldSelected;
        // Removing the handler just before adding it leaves one subscription, however often
        // Initialize runs.
        WorldManager.OnWorldSelected += WorldSelected;
        // A world selected before Initialize ran gets its campaigns loaded now, not on the next
        // event.
        if (WorldManager.CurrentWorld != null)
        {
            WorldSelected(WorldManager.CurrentWorld);
        }
    }

    static void WorldSelected(ContentItem world)
    {
        LoadAllCampaignsForWorld(world.As<World>());
    }

    /// <summary>
    /// Campaigns are kept as .rwcampaign files in the Campaigns folder beside the current world's
    /// file. Null while no world is selected.
    /// </summary>
    static string CampaignFolder()
    {
        if (WorldManager.CurrentWorld == null)
            return null;
        // Backslashes become forward slashes. For example, C:\Worlds\Home.world gives
        // C:/Worlds/Campaigns/.
        string folder = Path.GetDirectoryName(WorldManager.CurrentWorld.FullFilePath).Replace('\\', '/') + "/Campaigns/";
        // CreateDirectory does nothing for an existing folder, so each call can safely make sure
        // the folder exists.
        Directory.CreateDirectory(folder);
        return folder;
    }

    static void LoadAllCampaignsForWorld(World w)
    {
        // The list is replaced before the checks, so with no world it ends up empty and keeps none
        // of the previous world's campaigns.
        campaigns = new List<Campaign>();
        string folder = CampaignFolder();
        if (w == null || folder == null)
            return;

        // The name a campaign shows comes from the deserialized object, not from this file name.
        foreach (string file in Directory.GetFiles(folder, "*.rwcampaign"))
        {
            LoadCampaign(file.Replace('\\', '/'), w.Name, Path.GetFileNameWithoutExtension(file));
        }

        // The remembered selection is restored only after the whole folder is read and listeners
        // are told.
        OnNewCampaignsPopulated?.Invoke();
        LoadLastSelectedCampaign();
    }

    static void LoadCampaign(string filePath, string worldName, string campaignName)
    {
        // A path that no longer exists leads to CreateCampaign with the world's name, which saves
        // the new campaign and announces it.
        if (!File.Exists(filePath))
        {
            CreateCampaign(worldName);
            return;
        }
        try
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // Only the Campaign type may be reconstructed. Any other type name throws
            // SerializationException, which the catch absorbs, so that file never reaches the
            // list.
            binaryFormatter.Binder = new CampaignOnlyBinder();
            FileStream file = new FileStream(filePath, FileMode.Open);
            file.Position = 0;
            Campaign loadedCampaign = (Campaign)binaryFormatter.Deserialize(file);

            file.Close();

            campaigns.Add(loadedCampaign);
            if (OnCampaignAdded != null)
                OnCampaignAdded(loadedCampaign);
        }
        catch
        {
            Debug.Log(".rwmeta is not World type");
        }
    }

    sealed class CampaignOnlyBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only the full type name is compared. The assembly name recorded in the stream is
            // ignored.
            if (typeName == typeof(Campaign).FullName)
                return typeof(Campaign);
            throw new SerializationException("Unexpected type in campaign file: " + typeName);
        }
    }

    public static Campaign CurrentCampaign
    {
        get
        {
            return selectedCampaign;
        }
        private set
        {

        }
    }

    public static void CreateCampaign(string name)
    {
        // Null or empty names return silently, before the world check, so no prompt appears for
        // them.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if(WorldManager.CurrentWorld == null)
        {
            PromptManager.AlertPrompt("You need to have a World selected first.\nHonestly, I don't even know how you were able to click this button without doing that first");
            return;
        }

        // The stored world name is what GetCampaign later matches, together with the campaign
        // name.
        Campaign c = new Campaign(name, WorldManager.CurrentWorld.As<World>().Name);
        campaigns.Add(c);
        SaveCampaign(c);
        if (OnCampaignAdded != null)
            OnCampaignAdded(c);
    }

    static void LoadLastSelectedCampaign()
    {
        // With the empty default, nothing is reselected if no name was ever stored. A stored name
        // missing from this world clears the selection.
        string last = ConfigFileManager.GetVariable("LastCampaignSelected", "");
        if (!string.IsNullOrEmpty(last))
            SelectCampaignByName(last);
    }

    public static Campaign GetCampaign(string name, string world)
    {
        foreach (Campaign c in campaigns)
        {
            if (c.Name == name && c.World == world)
                return c;
        }
        return null;
    }

    public static void SaveCampaign(Campaign c)
    {
        string folder = CampaignFolder();
        if (c == null || folder == null)
            return;
        // The file name comes from AllowableFilenameString, so two names that map to the same
        // string share one path.
        FilesManager.SaveFile(c, folder + Utilities.AllowableFilenameString(c.Name) + ".rwcampaign");
    }

    /// <summary>
    /// Saves the selected campaign and remembers it for the next start.
    /// </summary>
    public static void SaveCurrentCampaign()
    {
        if (selectedCampaign == null)
            return;
        SaveCampaign(selectedCampaign);
        ConfigFileManager.SetConfigVariable("LastCampaignSelected", selectedCampaign.Name);
    }

    public static List<Campaign> GetAllCampaigns
    {
        get
        {
            // Returns a copy of the list. Callers may change it freely, but the Campaign objects
            // inside are shared.
            return new List<Campaign>(campaigns.ToArray());
        }
    }

    public static int NumberOfCampaigns
    {
        get
        {
            return campaigns.Count;
        }
    }

    public static void SelectCampaign(Campaign c)
    {
        // Selecting neither saves nor remembers anything. Only SaveCurrentCampaign writes the
        // config name.
        selectedCampaign = c;
        if(OnCampaignSelected != null)
        {
            OnCampaignSelected(selectedCampaign);
        }
    }

    public static void SelectCampaignByName(string name)
    {
        foreach (Campaign c in campaigns)
        {
            // Matches on name only, not world, and takes the first match in load order.
            if (c.Name == name)
            {
                SelectCampaign(c);
                return;
            }
        }
        // With no match, the selection is cleared and OnCampaignSelected still fires with null, so
        // handlers must accept null.
        SelectCampaign(null);
    }

    public static void DeleteCampaign(Campaign c)
    {
        // Removes the campaign from memory only. Its file stays and is loaded again on the next
        // world load, and a selected campaign stays selected.
        campaigns.Remove(c);
        if(OnNewCampaignsPopulated != null)
        {
            OnNewCampaignsPopulated();
        }
    }
}
