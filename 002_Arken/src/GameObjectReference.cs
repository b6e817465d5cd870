/*
 * Holds references assigned in the Unity inspector, such as UI templates, folder-hierarchy
 * entries, ambience controls, canvases and encyclopedia note fields, and exposes them through a
 * static instance. Other code can then reach these objects without serialized fields of its own.
 * Awake stores the instance, so the references can be read only after this component has awoken.
 */
using UnityEngine;

public class GameObjectReference: MonoBehaviour
{
    /// <summary>
    /// Set in Awake and null until then, so other objects that read it in their own Awake depend on
    /// the order in which components wake.
    /// </summary>
    public static GameObjectReference instance;

    public GameObject drasavoText;
    public GameObject drasavoTextButton;
    public GameObject drasavoTextImageButton;
    public GameObject t3Divider;
    public GameObject drasavoCheckbox;
    public GameObject drasavoInputField;
    public GameObject drasavoSlider;
    public GameObject drasavoBarButton;

    public GameObject rightClickMenu;
    public GameObject rightClickDivider;
    public GameObject rightClickButton;
    public GameObject addContentButton;

    public GameObject drasavoBaseMetaViewerGrid;
    public GameObject drasavoBaseMetaViewerList;
    /// <summary>
    /// Read-only alias for drasavoBaseMetaViewerList: both names give the same object, and only the
    /// list field is assigned in the inspector.
    /// </summary>
    public GameObject arkenBaseMetaViewerList { get { return drasavoBaseMetaViewerList; } }
    public GameObject packFolderHierarchyBase;
    public GameObject creatorFolderButton;
    public GameObject userFolderButton;
    public GameObject folderButton;
    public GameObject fileButton;
    public GameObject folderNest;
    public GameObject contentCreatorBtn;
    public GameObject contentPackNest;
    public GameObject contentPackBtn;

    public GameObject activeAmbiencesButton;
    public GameObject ambienceMixNest;
    public GameObject ambienceTrackButton;
    public GameObject ambienceAddOptionButton;
    public GameObject ambienceOptionButton;
    public GameObject ambientSoundObject;
    public GameObject oneOffSFXObject;
    public GameObject oneOffAmbienceObject;

    public GameObject musicTrackNest;

    public GameObject extendedCanvas;
    public GameObject popupCanvas;
    public GameObject popunderCanvas;
    public GameObject availableScreenBtn;
    public GameObject availableStreamBtn;

    public GameObject mapBaseObject;

    
    //Encyclopedia
    public GameObject addNoteFieldButton;
    public GameObject noteFieldNest;
    public GameObject noteFormatBar;

    public GameObject newNotePanel;

    public GameObject noteAliasButton;
    public GameObject noteAliasPanel;

    public GameObject noteAliasSelectionButton;
    public GameObject noteAliasSelectionPanel;

    public GameObject notePresetButton;

    public GameObject popupGlobalSearchPanel;
    public GameObject popupGlobalSearchResultButton;

    public GameObject noteFieldCategory;
    public GameObject noteFieldText;
    public GameObject noteFieldMedia;
    public GameObject noteFieldIcon;
    public GameObject noteFieldHLine;

    public GameObject noteFieldVision;
    public GameObject noteFieldControllable;
    public GameObject noteFieldListener;

    public GameObject noteFieldStatBlockGeneric;

    public GameObject noteFieldStatBlockGenericAddStatButton;
    public GameObject noteFieldStatBlockGenericSingleStatObject;
    public GameObject noteFieldStatBlockGenericSplitStatObject;
    public GameObject noteFieldStatBlockGenericMinMaxStatObject;

    public GameObject noteFieldSize;
    public GameObject noteField5e2014StatBlock;
    public GameObject noteField5e2014ItemBlock;
    public GameObject noteField5e2014SpellBlock;

    public GameObject noteFieldDarkVigilStatBlock;

    public GameObject noteFieldRollableTable;
    public GameObject noteFieldRollableTableRow;

    public GameObject noteField5e2024StatBlock;
    public GameObject noteField5e2024ItemBlock;
    public GameObject noteField5e2024SpellBlock;

    public GameObject noteFieldRemovableTextSection;

    public GameObject enabledPacksCreatorButton;
    public GameObject enabledPacksPackButton;

    /// <summary>
    /// Assigns without checking for an existing instance, so if several copies exist, the last one
    /// to wake replaces the others.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }
}
