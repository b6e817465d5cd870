/*
 * Fills a pack selection button from pack metadata and raises OnPackSelected with that metadata
 * when clicked. Initialize looks the pack up again by name and creator and sets the label, creator
 * text and image. It falls back to a bundled default texture when there is no entry or no image.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PackSelectionButton : MonoBehaviour {
    private DrasavoPackMeta myPackMeta;
    public DrasavoText packCreator;
    public DrasavoText contentLoadedCount;
    public event DrasavoPackMetaEvent OnPackSelected;
    
    public void Initialize(DrasavoPackMeta meta)
    {
        // The passed meta supplies only Name and Creator; everything after, including what
        // OnPackSelected sends, uses the looked-up entry.
        meta = DrasavoLibraryUpgrade.GetPackMeta(meta.Name, meta.Creator);
        GetComponent<DrasavoTextImageButton>().Text = meta?.Name;
        packCreator.Text = "By " + meta?.Creator;
        // meta may be null here when the library has no entry; the check below handles that case.
        myPackMeta = meta;
        if (meta == null)
        {
            GetComponent<RawImage>().texture = Resources.Load("Textures/Defaults/DefaultAudioPack") as Texture2D;
        }
        else if(meta.Image != null)
        {
            GetComponent<RawImage>().texture = meta.Image.GetTexture(false, false);
        }
        else
        {
            GetComponent<RawImage>().texture = Resources.Load("Textures/Defaults/DefaultAudioPack") as Texture2D;
        }
        GetComponent<DrasavoButton>().onClick.AddListener(Pressed);
    }

    public void SetContentAmount(int val)
    {
        contentLoadedCount.Text = "(" + val.ToString() + ")";
    }

    private void Pressed()
    {
        if (OnPackSelected != null)
        {
            OnPackSelected(myPackMeta);
        }
    }
}
