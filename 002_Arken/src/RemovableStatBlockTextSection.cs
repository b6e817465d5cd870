using UnityEngine;
using UnityEngine.UI;

// Removable UI Statblock section added by the player
public class RemovableStatBlockTextSection : MonoBehaviour {

    // Reference our "Remove Text" button
    public GameObject removeTextObj;

    // The main body where text is stored
    public TextStringInputField textField;

    // Source base for updating text content and footer link tags
    INoteUIRemovableTextField baseStatBlock;

    // Our custom section
    string mySection;


    // Get minimum info to work
    public void Initialize(string section, INoteUIRemovableTextField statBlock) {

        // Our text document
        baseStatBlock = statBlock;

        // The section we're working on
        mySection = section;

        }


    // Hit the UI's remove section
    public void RemoveTextSection() {

        // Firstly, remove all references to this section
        baseStatBlock.RemoveTextSection(mySection, this);

        // Finally, just delete this UI object after removing references
        Destroy(gameObject);

        }

}
