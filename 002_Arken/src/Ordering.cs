/*
 * Returns new lists of ContentItem sorted by name, artist, duration or category, ascending or
 * descending, and leaves the input list in its own order. Name sorting reads each item's name
 * through FilesManager.GetContentName. The other three read DrasavoAudioMeta fields and fall back
 * to name sorting when the first item is of another type. contentType is used only in the error
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ordering : MonoBehaviour
{
    public static List<ContentItem> OrderedByName(string contentType, bool orderAscending, List<ContentItem> content)
    {
        try
        {
            if (orderAscending)
            {
                // OrderBy is stable, so items with equal names keep their input order.
                return content.OrderBy(x => FilesManager.GetContentName(x.Content)).ToList();
            }
            else
            {
                return content.OrderByDescending(x => FilesManager.GetContentName(x.Content)).ToList();
            }
        }
        catch (Exception e)
        {
            // Logs the expected type and every item before rethrowing the caught exception, so the
            // caller still gets the failure.
            Debug.Log("FILE ORDERING ERROR!!");
            Debug.Log("Expected content type: " + contentType);
            Debug.Log("Listing content:");
            foreach (ContentItem c in content)
            {
                Debug.Log(c);
            }

            throw e;
        }
    }

    public static List<ContentItem> OrderedByArtist(string contentType, bool orderAscending, List<ContentItem> content)
    {
        // Only the first item is type-checked, and an empty list sorts to an empty list. Past this
        // check every item is cast, so all of them must be DrasavoAudioMeta.
        if (content.Count > 0 && !(content[0].Content is DrasavoAudioMeta))
        {
            return OrderedByName(contentType, orderAscending, content);
        }

        if (orderAscending)
        {
            return content.OrderBy(x => ((DrasavoAudioMeta)(x.Content)).ArtistString).ToList();
        }
        else
        {
            return content.OrderByDescending(x => ((DrasavoAudioMeta)(x.Content)).ArtistString).ToList();
        }
    }

    public static List<ContentItem> OrderedByDuration(string contentType, bool orderAscending, List<ContentItem> content)
    {
        if (content.Count > 0 && !(content[0].Content is DrasavoAudioMeta))
        {
            return OrderedByName(contentType, orderAscending, content);
        }

        if (orderAscending)
        {
            return content.OrderBy(x => ((DrasavoAudioMeta)(x.Content)).Duration).ToList();
        }
        else
        {
            return content.OrderByDescending(x => ((DrasavoAudioMeta)(x.Content)).Duration).ToList();
        }
    }

    public static List<ContentItem> OrderedByCategory(string contentType, bool orderAscending, List<ContentItem> content)
    {
        if (content.Count > 0 && !(content[0].Content is DrasavoAudioMeta))
        {
            return OrderedByName(contentType, orderAscending, content);
        }

        if (orderAscending)
        {
            return content.OrderBy(x => ((DrasavoAudioMeta)(x.Content)).Category).ToList();
        }
        else
        {
            return content.OrderByDescending(x => ((DrasavoAudioMeta)(x.Content)).Category).ToList();
        }
    }
}
