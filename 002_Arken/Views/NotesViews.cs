using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The notes part's prefabs: the note window, the dice history rows, the search filter and token
/// buttons, the item button, and the encyclopedia prefabs the scene's GameObjectReference holds
/// (under "Prefabs/UI/Encyclopedia/&lt;its field name&gt;").
/// </summary>
public static class NotesViews
{
    const string Encyclopedia = "Prefabs/UI/Encyclopedia/";

    public static void Register()
    {
        Resources.Register("Prefabs/UI/Windows/NoteWindow", NoteWindow);
        CoreViews.RegisterOnUILayer("Prefabs/UI/Dice/DiceResultCollectionObject", () =>
        {
            // The roll's row shows its details when clicked; its button rolls the same dice again.
            var r = Build<DiceResultCollectionObject>("DiceResultCollectionObject").GetComponent<DiceResultCollectionObject>();
            r.myText.onClick.AddListener(r.ToggleDetailedResults);
            Wire(Child(r.gameObject, "RerollButton"), r.RerollDice);
            return r.gameObject;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Dice/DiceResultList", () => Build<DiceResultListObject>("DiceResultList"));
        CoreViews.RegisterOnUILayer("Prefabs/UI/Prompts/DicePrompt", () => Build<DicePrompt>("DicePrompt"));
        // A filter chip is removed by its click.
        CoreViews.RegisterOnUILayer("Prefabs/UI/ContentLibrary/SearchFilterBtn", () =>
        {
            GameObject go = Build<SearchFilterBtn>("SearchFilterBtn", null, typeof(Image), typeof(DrasavoButton));
            go.GetComponent<DrasavoButton>().onClick.AddListener(go.GetComponent<SearchFilterBtn>().RemoveFilter);
            return go;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/ContentLibrary/DrasavoTokenViewer", () => Build<DrasavoTokenViewer>("DrasavoTokenViewer",
            v =>
            {
                v.GetComponent<DrasavoTextImageButton>().targetGraphic = Child(v.gameObject, "Label").AddComponent<DrasavoText>();
                // The content-type badge names its type in a tooltip.
                v.contentTypeImg = Child(v.gameObject, "contentTypeImg").AddComponent<Image>();
                v.contentTypeImg.gameObject.AddComponent<TooltipTextObject>();
            },
            typeof(DrasavoTextImageButton)));
        Resources.Register("Prefabs/Creation/ItemButton", () =>
        {
            GameObject go = Build<Image>("ItemButton", null, typeof(Button));
            Child(go, "Text").AddComponent<TextMeshProUGUI>();
            return go;
        });

        Resources.Register(Encyclopedia + "addNoteFieldButton", () => Build<DrasavoButton>("AddNoteFieldButton", null, typeof(Image)));
        Resources.Register(Encyclopedia + "noteFieldNest", () => Build<VerticalLayoutGroup>("NoteFieldNest"));
        Resources.Register(Encyclopedia + "noteFormatBar", () => Build<HorizontalLayoutGroup>("NoteFormatBar"));
        Resources.Register(Encyclopedia + "newNotePanel", () =>
        {
            var p = Build<CreateNewNotePanel>("NewNotePanel").GetComponent<CreateNewNotePanel>();
            Wire(Child(p.gameObject, "ConfirmButton"), p.ConfirmNewNote);
            Wire(Child(p.gameObject, "CancelButton"), p.Cancel);
            return p.gameObject;
        });
        Resources.Register(Encyclopedia + "noteAliasButton", () =>
        {
            var b = Build<NoteAliasButton>("NoteAliasButton").GetComponent<NoteAliasButton>();
            Wire(Child(b.gameObject, "RemoveButton"), b.RemoveAlias);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "noteAliasPanel", () =>
        {
            var p = Build<NoteAliasPanel>("NoteAliasPanel").GetComponent<NoteAliasPanel>();
            Wire(Child(p.gameObject, "AddButton"), p.AddAlias);
            Wire(Child(p.gameObject, "CloseButton"), p.Close);
            return p.gameObject;
        });
        // A link's name is picked by its button and confirmed by the panel's.
        Resources.Register(Encyclopedia + "noteAliasSelectionButton", () =>
        {
            var b = Build<NoteAliasSelectionButton>("NoteAliasSelectionButton").GetComponent<NoteAliasSelectionButton>();
            b.aliasName.onClick.AddListener(b.AliasSelected);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "noteAliasSelectionPanel", () =>
        {
            var p = Build<NoteAliasSelectionPanel>("NoteAliasSelectionPanel").GetComponent<NoteAliasSelectionPanel>();
            Wire(Child(p.gameObject, "ConfirmButton"), p.ConfirmSelection);
            return p.gameObject;
        });
        Resources.Register(Encyclopedia + "notePresetButton", () =>
        {
            var b = Build<NotePresetButton>("NotePresetButton", p =>
            {
                // The highlight works on the button's own object.
                GameObject button = Child(p.gameObject, "Button");
                button.AddComponent<DrasavoText>();
                p.myButton = button.AddComponent<TextButton>();
                p.highlight = button.AddComponent<MultiMenuHighlight>();
            }).GetComponent<NotePresetButton>();
            // A click picks the template; the cross deletes a user template.
            b.myButton.onClick.AddListener(b.Selected);
            Wire(b.closeButton, b.Delete);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "popupGlobalSearchPanel", () => Build<PopupGlobalSearchPanel>("PopupGlobalSearchPanel"));
        Resources.Register(Encyclopedia + "popupGlobalSearchResultButton", () =>
        {
            GameObject go = Build<PopupGlobalSearchResult>("PopupGlobalSearchResult",
                r => r.GetComponent<ArkenTextImageButton>().targetGraphic = Child(r.gameObject, "Label").AddComponent<DrasavoText>(),
                typeof(ArkenTextImageButton));
            // A result is picked by its click.
            go.GetComponent<ArkenTextImageButton>().onClick.AddListener(go.GetComponent<PopupGlobalSearchResult>().Activate);
            return go;
        });
        Resources.Register(Encyclopedia + "noteFieldCategory", () =>
        {
            GameObject go = Build<ArkenNoteFieldUICategory>("NoteFieldCategory", r =>
            {
                // The drop box's image is on the box, so a dragged field let go over it hits the object holding ArkenDropContentBox.
                GameObject box = Child(r.gameObject, "dropBox");
                DrasavoUIImage image = box.AddComponent<DrasavoUIImage>();
                r.dropBox = box.AddComponent<ArkenDropContentBox>();
                r.dropBox.dropBoxImg = image;
                Fill(r.dropBox, 1);
            }, typeof(Image), typeof(ArkenTextImageButton));
            go.GetComponent<ArkenTextImageButton>().targetGraphic = Child(go, "Label").AddComponent<DrasavoText>();
            // The root row removes two pairs of drag points.
            foreach (string n in new[] { "TopDragPoint", "BottomDragPoint", "TopDragPoint", "BottomDragPoint" }) Child(go, n).AddComponent<Image>();
            // The folder's name opens and closes it.
            ArkenNoteFieldUICategory row = go.GetComponent<ArkenNoteFieldUICategory>();
            row.myText.onClick.AddListener(row.ToggleCategory);
            return go;
        });
        Resources.Register(Encyclopedia + "noteFieldText", () => Build<ArkenNoteFieldUIText>("NoteFieldText"));
        Resources.Register(Encyclopedia + "noteFieldMedia", () =>
        {
            var m = Build<ArkenNoteFieldUIMedia>("NoteFieldMedia", f =>
            {
                // The corner handle resizes its own field's frame, springing back to its rest point.
                f.mediaDragHandle = Child(f.gameObject, "mediaDragHandle").AddComponent<ExpandMediaFieldHandle>();
                f.mediaDragHandle.gameObject.AddComponent<Image>();
                f.mediaDragHandle.mediaField = f;
                f.mediaDragHandle.defaultPos = Child(f.gameObject, "HandleRestPoint").transform;
            }).GetComponent<ArkenNoteFieldUIMedia>();
            Wire(Child(m.gameObject, "SelectImageButton"), m.SelectImage);
            Wire(m.openInNewWindowBtn, m.OpenImageWindow);
            Wire(Child(m.gameObject, "PlayButton"), m.PlayVideo);
            Wire(Child(m.gameObject, "StopButton"), m.StopVideo);
            return m.gameObject;
        });
        Resources.Register(Encyclopedia + "noteFieldIcon", () =>
        {
            var i = Build<ArkenNoteFieldUIIcon>("NoteFieldIcon", f =>
            {
                // The identifier's colour swatch shows on its own image.
                GameObject swatch = Child(f.gameObject, "tokenIdentifierColourSelector");
                swatch.AddComponent<Image>();
                f.tokenIdentifierColourSelector = swatch.AddComponent<DrasavoColourSelector>();
            }).GetComponent<ArkenNoteFieldUIIcon>();
            // The token identifier's controls, as the prefab wires them.
            i.showTokenNumber.onValueChanged.AddListener(i.SetShowTokenIdentifier);
            i.tokenNumberField.onEndEdit.AddListener(i.SetTokenIdentifier);
            Wire(Child(i.gameObject, "SelectImageButton"), i.SelectImage);
            return i.gameObject;
        });
        // The line's drag point takes its clicks (its menu).
        Resources.Register(Encyclopedia + "noteFieldHLine", () => Build<ArkenNoteFieldUIHLine>("NoteFieldHLine",
            h => h.mainDragPoint = Child(h.gameObject, "mainDragPoint").AddComponent<PassClickToOther>().gameObject));
        Resources.Register(Encyclopedia + "noteFieldVision", () =>
        {
            var v = Build<ArkenNoteFieldUIVision>("NoteFieldVision", f =>
            {
                // Distance in squares; angles in degrees.
                f.visionDistanceSlider = CoreViews.Slider("visionDistanceSlider", f.transform);
                f.visionDistanceSlider.maxValue = 100;
                f.visionFOVSlider = CoreViews.Slider("visionFOVSlider", f.transform);
                f.visionFOVSlider.maxValue = 360;
                f.visionDirectionSlider = CoreViews.Slider("visionDirectionSlider", f.transform);
                f.visionDirectionSlider.maxValue = 360;
            }).GetComponent<ArkenNoteFieldUIVision>();
            v.visionStateToggle.onValueChanged.AddListener(v.SetVisionState);
            v.visionWorksWhileHiddenToggle.onValueChanged.AddListener(v.SetVisionWorksWhileHidden);
            v.darkVisionCheckbox.onValueChanged.AddListener(v.SetDarkvision);
            v.nightVisionCheckbox.onValueChanged.AddListener(v.SetNightvision);
            v.visionDistanceSlider.onValueChanged.AddListener(v.SetVisionDistance);
            v.visionFOVSlider.onValueChanged.AddListener(v.SetVisionFOV);
            v.visionDirectionSlider.onValueChanged.AddListener(v.SetVisionDirection);
            return v.gameObject;
        });
        Resources.Register(Encyclopedia + "noteFieldControllable", () =>
        {
            var c = Build<ArkenNoteFieldUIControllable>("NoteFieldControllable").GetComponent<ArkenNoteFieldUIControllable>();
            // Each change is saved, as the prefab wires the row's Save beside it.
            c.touchControllableToggle.onValueChanged.AddListener(c.SetTouchControl);
            c.touchControllableToggle.onValueChanged.AddListener(v => c.Save());
            c.controlGroupedToggle.onValueChanged.AddListener(c.SetControlGrouped);
            c.controlGroupedToggle.onValueChanged.AddListener(v => c.Save());
            return c.gameObject;
        });
        Resources.Register(Encyclopedia + "noteFieldListener", () =>
        {
            var l = Build<ArkenNoteFieldUIListener>("NoteFieldListener").GetComponent<ArkenNoteFieldUIListener>();
            l.listenerActiveToggle.onValueChanged.AddListener(l.SetListenerActive);
            l.listenerActiveToggle.onValueChanged.AddListener(v => l.Save());
            return l.gameObject;
        });
        Resources.Register(Encyclopedia + "noteFieldStatBlockGeneric", () => Build<ArkenNoteFieldUIStatBlock>("NoteFieldStatBlock"));
        Resources.Register(Encyclopedia + "noteFieldStatBlockGenericAddStatButton", () => Build<DrasavoButton>("AddStatButton", null, typeof(Image)));
        Resources.Register(Encyclopedia + "noteFieldStatBlockGenericSingleStatObject", () => Build<DrasavoNoteFieldUIStat>("SingleStat", IndicatorButton));
        Resources.Register(Encyclopedia + "noteFieldStatBlockGenericSplitStatObject", () => Build<DrasavoNoteFieldUIStat>("SplitStat", IndicatorButton));
        Resources.Register(Encyclopedia + "noteFieldStatBlockGenericMinMaxStatObject", () => Build<DrasavoNoteFieldUIStat>("MinMaxStat", s =>
        {
            IndicatorButton(s);
            s.altFieldIsNumber = true;
        }));
        Resources.Register(Encyclopedia + "noteFieldSize", () =>
        {
            var z = Build<ArkenNoteFieldUISize>("NoteFieldSize").GetComponent<ArkenNoteFieldUISize>();
            z.sizeInput.onEndEdit.AddListener(z.SetSize);
            return z.gameObject;
        });
        Resources.Register(Encyclopedia + "noteField5e2014StatBlock", () =>
        {
            var b = Build<ArkenNoteFieldUIStatBlock5e>("NoteField5eStatBlock", s => s.fieldindicatedBtn = ImageButton(s, "fieldindicatedBtn")).GetComponent<ArkenNoteFieldUIStatBlock5e>();
            Wire(b.editButton, b.ToggleEditMode);
            Wire(b.addAbilityBtn, b.AddAbility);
            Wire(b.addActionBtn, b.AddAction);
            Wire(b.addReactionBtn, b.AddReaction);
            Wire(b.addLegendaryActionBtn, b.AddLegendaryAction);
            Wire(b.toggleSavingThrowsField, b.ToggleSavingThrowsSection);
            Wire(b.toggleDamageResistanceField, b.ToggleDamageResistancesSection);
            Wire(b.toggleDamageVulnerabilitiesField, b.ToggleDamageVulnerabilitiesSection);
            Wire(b.toggleDamageImmunitiesField, b.ToggleDamageImmunitiesSection);
            Wire(b.toggleConditionsField, b.ToggleConditionImmunitiesSection);
            b.hitPointsCurrentField.onEndEdit.AddListener(b.SetHitPointsCurrent);
            b.hitPointsMaxField.onEndEdit.AddListener(b.SetHitPointsMaximum);
            b.fieldindicatedBtn.onClick.AddListener(b.ToggleHitPointsVisible);
            // The optional rows the block shows or hides, each holding its field.
            foreach (TextStringInputField f in new[] { b.savingThrowsField, b.damageResistancesField, b.damageVulnerabilitiesField, b.damageImmunitiesField, b.conditionImmunitiesField })
                f.transform.SetParent(Child(b.gameObject, f.name + "Row").transform, false);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "noteField5e2014ItemBlock", () => Build<ArkenNoteFieldUI5eItemBlock>("NoteField5eItemBlock"));
        Resources.Register(Encyclopedia + "noteField5e2014SpellBlock", () => Build<ArkenNoteFieldUI5eSpellBlock>("NoteField5eSpellBlock"));
        Resources.Register(Encyclopedia + "noteFieldDarkVigilStatBlock", () =>
        {
            var b = Build<ArkenNoteFieldUIStatBlockDarkVigil>("NoteFieldDarkVigilStatBlock").GetComponent<ArkenNoteFieldUIStatBlockDarkVigil>();
            // The edit toggle is wired in the prefab alone (the script names no field for it).
            Wire(Child(b.gameObject, "EditButton"), b.ToggleEditMode);
            Wire(b.addAbilityBtn, b.AddAbility);
            Wire(b.addActionBtn, b.AddAction);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "noteFieldRollableTable", () =>
        {
            var t = Build<ArkenNoteFieldUIRollableTable>("NoteFieldRollableTable",
                f => f.rowHolder = Child(f.gameObject, "RowHolder").AddComponent<DrasavoVerticalLayoutGroup>().transform).GetComponent<ArkenNoteFieldUIRollableTable>();
            Wire(t.addRowBtn, t.AddRow);
            Wire(Child(t.gameObject, "RollButton"), t.Roll);
            Wire(Child(t.gameObject, "EditButton"), t.ToggleEditMode);
            return t.gameObject;
        });
        Resources.Register(Encyclopedia + "noteFieldRollableTableRow", () =>
        {
            var r = Build<Arken.ContentContainers.ArkenNoteFieldUIRollableTableRow>("NoteFieldRollableTableRow").GetComponent<Arken.ContentContainers.ArkenNoteFieldUIRollableTableRow>();
            r.fromField.onEndEdit.AddListener(r.SetFrom);
            r.toField.onEndEdit.AddListener(r.SetTo);
            Wire(r.removeRowBtn, r.RemoveRow);
            return r.gameObject;
        });
        Resources.Register(Encyclopedia + "noteField5e2024StatBlock", () =>
        {
            var b = Build<ArkenNoteFieldUI5e2024StatBlock>("NoteField5e2024StatBlock", s => s.fieldindicatedBtn = ImageButton(s, "fieldindicatedBtn")).GetComponent<ArkenNoteFieldUI5e2024StatBlock>();
            Wire(b.editButton, b.ToggleEditMode);
            Wire(b.addTraitBtn, b.AddTrait);
            Wire(b.addActionBtn, b.AddAction);
            Wire(b.addBonusActionBtn, b.AddBonusAction);
            Wire(b.addReactionBtn, b.AddReaction);
            Wire(b.addLegendaryActionBtn, b.AddLegendaryAction);
            Wire(b.toggleDamageResistanceField, b.ToggleResistancesSection);
            Wire(b.toggleDamageVulnerabilitiesField, b.ToggleVulnerabilitiesSection);
            Wire(b.toggleDamageImmunitiesField, b.ToggleImmunitiesSection);
            Wire(b.toggleGearField, b.ToggleGearSection);
            b.hitPointsCurrentField.onEndEdit.AddListener(b.SetHitPointsCurrent);
            b.hitPointsMaxField.onEndEdit.AddListener(b.SetHitPointsMaximum);
            b.fieldindicatedBtn.onClick.AddListener(b.ToggleHitPointsVisible);
            // The optional rows the block shows or hides, each holding its field.
            foreach (TextStringInputField f in new[] { b.resistancesField, b.vulnerabilitiesField, b.immunitiesField, b.gearField })
                f.transform.SetParent(Child(b.gameObject, f.name + "Row").transform, false);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "noteField5e2024ItemBlock", () =>
        {
            var b = Build<ArkenNoteFieldUI5e2024ItemBlock>("NoteField5e2024ItemBlock").GetComponent<ArkenNoteFieldUI5e2024ItemBlock>();
            Wire(b.editButton, b.ToggleEditMode);
            Wire(b.toggleAbilityField, b.SetShowAbilityField);
            Wire(b.toggleUtilizeField, b.SetShowUtilizeField);
            Wire(b.toggleCraftField, b.SetShowCraftField);
            // The optional rows the block shows or hides, each holding its field.
            foreach (TextStringInputField f in new[] { b.abilityField, b.utilizeField, b.craftField })
                f.transform.SetParent(Child(b.gameObject, f.name + "Row").transform, false);
            return b.gameObject;
        });
        Resources.Register(Encyclopedia + "noteField5e2024SpellBlock", () => Build<ArkenNoteFieldUI5e2024SpellBlock>("NoteField5e2024SpellBlock"));
        // The notes folder tree's buttons and the search result row.
        Resources.Register(Encyclopedia + "packFolderHierarchyBase", () => FolderButton<ArkenPackFolderHierarchyBase>("PackFolder"));
        Resources.Register(Encyclopedia + "creatorFolderButton", () => FolderButton<DrasavoCreatorFolderHierarchyButton>("CreatorFolder"));
        Resources.Register(Encyclopedia + "folderButton", () => FolderButton<DrasavoFolderHierarchyButton>("Folder"));
        Resources.Register(Encyclopedia + "fileButton", () => Build<DrasavoFileButton>("FileButton",
            f => f.GetComponent<TextButton>().targetGraphic = Child(f.gameObject, "Label").AddComponent<DrasavoText>(),
            typeof(TextButton), typeof(MultiMenuHighlight), typeof(MultiSelectable)));
        Resources.Register(Encyclopedia + "folderNest", () => Build<VerticalLayoutGroup>("FolderNest"));
        Resources.Register(Encyclopedia + "drasavoBaseMetaViewerList", () => Build<DrasavoBaseMetaViewer>("BaseMetaViewer",
            v => v.GetComponent<DrasavoTextImageButton>().targetGraphic = Child(v.gameObject, "Label").AddComponent<DrasavoText>(),
            typeof(DrasavoTextImageButton), typeof(MultiSelectable)));
        // Its text field's background is its target graphic (a stat block clears its colour while the section may still sleep).
        Resources.Register(Encyclopedia + "noteFieldRemovableTextSection", () =>
        {
            var r = Build<RemovableStatBlockTextSection>("RemovableTextSection").GetComponent<RemovableStatBlockTextSection>();
            r.textField.targetGraphic = r.textField.GetComponent<Image>();
            Wire(r.removeTextObj, r.RemoveTextSection);
            return r.gameObject;
        });
    }

    /// <summary>The scene's part: points each of GameObjectReference's encyclopedia fields at its prefab.</summary>
    public static void SetSceneReferences(GameObjectReference reference)
    {
        foreach (FieldInfo f in typeof(GameObjectReference).GetFields())
        {
            if (f.FieldType != typeof(GameObject) || f.GetValue(reference) as GameObject != null) continue;
            GameObject prefab = Resources.Load(Encyclopedia + f.Name) as GameObject;
            if (prefab != null) f.SetValue(reference, prefab);
        }
    }

    /// <summary>
    /// The main scene's part: the dice roller, the content index's loader, the encyclopedia menu
    /// with its note panel and the taskbar search, on the main canvas (the one a drag looks under) in a holder made after
    /// the managers they call on wake (FilesManager, the references), which the engine wakes in the order made; then this part's
    /// panels under the side menu's tabs (dice, tokens, content index, notes settings) and the
    /// widget strip's dice widget.
    /// </summary>
    public static void AddToMainScene()
    {
        Build<DiceRoller>("DiceRoller");
        new GameObject("LoadIndex").AddComponent<LoadIndex>();
        Transform canvas = new GameObject("NotesCanvas", typeof(RectTransform)).transform;
        canvas.SetParent(GameObject.FindGameObjectWithTag("MainMenuCanvas").transform, false);
        StandaloneNoteWindow notePanel = Build<StandaloneNoteWindow>("NotePanel").GetComponent<StandaloneNoteWindow>();
        FormatBar(notePanel);
        HeaderButtons(notePanel);
        DropIndicator(notePanel);
        notePanel.transform.SetParent(canvas, false);
        notePanel.noteScroll.gameObject.AddComponent<ScrollRectOverride>();
        notePanel.contentHolder.gameObject.AddComponent<LayoutElement>();
        EncyclopediaMenu menu = Build<EncyclopediaMenu>("EncyclopediaMenu", m => m.notePanel = notePanel).GetComponent<EncyclopediaMenu>();
        menu.transform.SetParent(canvas, false);
        Wire(Child(menu.gameObject, "NewNoteButton"), menu.CreateNote);
        Wire(Child(menu.gameObject, "NewTemplateButton"), menu.CreateNotePreset);
        Wire(Child(menu.gameObject, "ContentLibraryButton"), menu.OpenContentLibrary);
        TaskbarSearch search = Build<TaskbarSearch>("TaskbarSearch").GetComponent<TaskbarSearch>();
        // Typing in the search box runs the search, as the prefab wires it.
        search.searchField.onValueChanged.AddListener(search.SetSearchText);
        search.transform.SetParent(canvas, false);

        // The side menu's tabs of this part (on each side menu the scene holds).
        foreach (CartographerTierMenuActivation tabs in UnityEngine.Object.FindObjectsOfType<CartographerTierMenuActivation>())
        {
            DiceTab(tabs.t2LivePlayDice.objs[0].transform);
            TokenTab(tabs.t2LivePlayTokens.objs[0].transform);
            ContentIndexTab(tabs.t2ContentIndex.objs[0].transform);
            NoteSettingsTab(tabs.t2SettingsNotes.objs[0].transform);
        }
        DiceWidgetSlot(UnityEngine.Object.FindObjectOfType<WidgetManager>().diceWidget);
    }

    static readonly string[] Dice = { "d4", "d6", "d8", "d10", "d12", "d20", "d100" };

    /// <summary>
    /// The Live Play dice tab: one button per die (click adds one, right click removes one, shift
    /// asks the count), the modifier, roll and clear buttons, the options, the history, and below
    /// them the dice settings with each die type's colours.
    /// </summary>
    static void DiceTab(Transform tab)
    {
        DicePanel panel = Build<DicePanel>("DicePanel").GetComponent<DicePanel>();
        panel.transform.SetParent(tab, false);
        foreach (string die in Dice)
        {
            DrasavoText count = (DrasavoText)typeof(DicePanel).GetField(die + "Count").GetValue(panel);
            GameObject button = Build<DicePanelDiceUI>(die, u =>
            {
                u.dicePanel = panel;
                u.diceType = die;
                u.diceCountText = count;
            }, typeof(Image), typeof(DrasavoButton));
            button.transform.SetParent(panel.transform, false);
            count.transform.SetParent(button.transform, false);
        }
        panel.modifier.onEndEdit.AddListener(panel.SetModifierValue);
        Wire(Child(panel.gameObject, "RollButton"), panel.Roll);
        Wire(Child(panel.gameObject, "ClearAllDiceButton"), panel.ClearAllDice);
        Wire(Child(panel.gameObject, "ClearHistoryButton"), panel.ClearDiceHistory);
        Wire(panel.clear3DDiceBtn, panel.Clear3DDice);
        panel.roll3DToggle.onValueChanged.AddListener(panel.SetDiceRoll3D);
        panel.playersSeeDiceRoll.onValueChanged.AddListener(panel.SetPlayersSeeDice);

        DiceSettingsPanel settings = Build<DiceSettingsPanel>("DiceSettings", d => d.diceDurationSlider = CoreViews.Slider("diceDurationSlider", d.transform)).GetComponent<DiceSettingsPanel>();
        settings.transform.SetParent(tab, false);
        // Seconds the 3D dice stay.
        settings.diceDurationSlider.minValue = 1;
        settings.diceDurationSlider.maxValue = 30;
        settings.diceDurationSlider.onValueChanged.AddListener(settings.SetDiceDuration);
        settings.diceRollAboveUIToggle.onValueChanged.AddListener(panel.SetDiceRollAboveUI);
        foreach (DeterministicDice.diceTypeList type in Enum.GetValues(typeof(DeterministicDice.diceTypeList)))
        {
            SetDiceColourOptions colours = Build<SetDiceColourOptions>(type + "Colours", o =>
            {
                o.diceType = type;
                o.diceColourSelector = ColourButton(o, "DiceColour");
                o.textColourSelector = ColourButton(o, "TextColour");
                o.resultColourSelector = ColourButton(o, "ResultColour");
            }).GetComponent<SetDiceColourOptions>();
            colours.transform.SetParent(settings.transform, false);
            colours.diceColourSelector.GetComponent<DrasavoButton>().onClick.AddListener(colours.BeginSetDiceColour);
            colours.textColourSelector.GetComponent<DrasavoButton>().onClick.AddListener(colours.BeginSetTextColour);
            colours.resultColourSelector.GetComponent<DrasavoButton>().onClick.AddListener(colours.BeginSetResultColour);
        }
    }

    /// <summary>A colour swatch clicked to pick its colour.</summary>
    static DrasavoColourSelector ColourButton(Component owner, string name)
    {
        GameObject swatch = Child(owner.gameObject, name);
        DrasavoButton button = swatch.AddComponent<DrasavoButton>();
        button.targetGraphic = swatch.AddComponent<Image>();
        return swatch.AddComponent<DrasavoColourSelector>();
    }

    /// <summary>The widget strip's dice slot: one 3D roll button per die and the button opening the dice tab.</summary>
    static void DiceWidgetSlot(GameObject slot)
    {
        DiceWidget widget = slot.AddComponent<DiceWidget>();
        UnityAction[] rolls = { widget.RollD4, widget.RollD6, widget.RollD8, widget.RollD10, widget.RollD12, widget.RollD20, widget.RollD100 };
        for (int i = 0; i < Dice.Length; i++)
            Wire(Child(slot, Dice[i].ToUpper()), rolls[i]);
        Wire(Child(slot, "OpenFullPanel"), widget.OpenFullPanel);
    }

    /// <summary>The Live Play tokens tab: the search box and the player / NPC switch over the token palette.</summary>
    static void TokenTab(Transform tab)
    {
        TokenPanel tokens = Build<TokenPanel>("TokenPanel").GetComponent<TokenPanel>();
        tokens.transform.SetParent(tab, false);
        tokens.searchText.onValueChanged.AddListener(tokens.LoadTokens);
        tokens.playerPlacementBtn.onClick.AddListener(() => tokens.SetIsPlayerToken(true));
        tokens.npcPlacementBtn.onClick.AddListener(() => tokens.SetIsPlayerToken(false));
        // The scrollbar's handle, whose first child shows while hovered.
        tokens.scrollbar.handleRect = Child(tokens.scrollbar.gameObject, "Handle").AddComponent<Image>().rectTransform;
        Child(tokens.scrollbar.handleRect.gameObject, "Hover").AddComponent<Image>();
        tokens.scrollbar.size = 1f; // the list fits in its view until it grows past it
    }

    /// <summary>The Content tab's index panel: the rebuild button and the start-up option.</summary>
    static void ContentIndexTab(Transform tab)
    {
        ContentIndexPanel index = Build<ContentIndexPanel>("ContentIndexPanel").GetComponent<ContentIndexPanel>();
        index.transform.SetParent(tab, false);
        Wire(Child(index.gameObject, "RebuildButton"), index.RebuildIndex);
        index.indexContentLibraryOnStartup.onValueChanged.AddListener(index.SetIndexOnStartup);
    }

    /// <summary>
    /// The notes settings tab: the dropdown (options in the order DropdownChanged reads them)
    /// over one subpanel each, holding the rows of the defaults it names.
    /// </summary>
    static void NoteSettingsTab(Transform tab)
    {
        EncyclopediaSettingsPanel settings = Build<EncyclopediaSettingsPanel>("EncyclopediaSettings").GetComponent<EncyclopediaSettingsPanel>();
        settings.gameObject.SetActive(false);
        settings.transform.SetParent(tab, false);
        settings.settingsDropdown.AddOptions(new List<string> { "Autolinking", "Folders", "Horizontal Lines", "Media Frames", "Size", "Stat Blocks", "Text", "Vision" });
        settings.settingsDropdown.onValueChanged.AddListener(settings.DropdownChanged);
        settings.allSettingsPanels.AddRange(new[] { settings.autoLinkSettings, settings.folderSettings, settings.hLineSettings, settings.mediaFrameSettings, settings.sizeSettings, settings.statBlockSettings, settings.textSettings, settings.visionSettings });
        NumberRow(settings.textSettings, "NoteTextSize");
        NumberRow(settings.hLineSettings, "NoteHLineThickness");
        ColourRows(settings.folderSettings, "NoteCategoryColour");
        ColourRows(settings.textSettings, "NoteTextColour", "NoteTextFieldColour", "NoteTextHeadingColour", "NoteLinkColour");
        ColourRows(settings.hLineSettings, "NoteHLineColour");
        ColourRows(settings.mediaFrameSettings, "NoteMediaFrameColour");
        ColourRows(settings.sizeSettings, "NoteSizeFieldHeadingColour");
        ColourRows(settings.statBlockSettings, "NoteStatBlockFieldNameColour", "NoteStatBlockFieldFrameColour", "NoteStatFieldNameColour", "NoteStatFieldFrameColour", "NoteStatFieldCurrentValueColour", "NoteStatFieldAltValueColour");
        ColourRows(settings.visionSettings, "NoteVisionFieldHeadingColour");
        DrasavoSlider caret = CoreViews.Slider("CaretWidth", settings.textSettings.transform);
        caret.minValue = 1;
        caret.maxValue = 10;
        caret.gameObject.AddComponent<DefaultNoteNumber>().myVar = "CaretWidth";
        caret.onValueChanged.AddListener(caret.GetComponent<DefaultNoteNumber>().SetNumber);
        settings.gameObject.SetActive(true);
    }

    static void NumberRow(GameObject panel, string variable)
    {
        DefaultNoteNumber row = Build<DefaultNoteNumber>(variable, n => n.myVar = variable, typeof(Image), typeof(DrasavoInputField)).GetComponent<DefaultNoteNumber>();
        DrasavoInputField input = row.GetComponent<DrasavoInputField>();
        input.textComponent = Child(row.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        input.onEndEdit.AddListener(row.SetNumber);
        row.transform.SetParent(panel.transform, false);
    }

    static void ColourRows(GameObject panel, params string[] variables)
    {
        foreach (string variable in variables)
        {
            DefaultNoteColourUI row = Build<DefaultNoteColourUI>(variable, c => c.myVar = variable).GetComponent<DefaultNoteColourUI>();
            ColourButton(row, "Colour").GetComponent<DrasavoButton>().onClick.AddListener(row.SelectNewColour);
            row.transform.SetParent(panel.transform, false);
        }
    }

    /// <summary>A stat's token-indicator button shows its state on its own image.</summary>
    static void IndicatorButton(DrasavoNoteFieldUIStat stat)
    {
        stat.fieldindicatedBtn = ImageButton(stat, "fieldindicatedBtn");
        stat.fieldindicatedBtn.onClick.AddListener(stat.Toggleindicated);
    }

    static DrasavoButton ImageButton(Component owner, string name)
    {
        GameObject button = Child(owner.gameObject, name);
        button.AddComponent<DrasavoUIImage>();
        return button.AddComponent<DrasavoButton>();
    }

    /// <summary>A stat block's button object, clicked as its prefab wires it.</summary>
    static void Wire(GameObject button, UnityAction pressed)
    {
        DrasavoButton b = button.AddComponent<DrasavoButton>();
        b.targetGraphic = button.AddComponent<Image>();
        b.onClick.AddListener(pressed);
    }

    /// <summary>A stat block's section checkbox, whose change is handed to the block.</summary>
    static void Wire(GameObject checkbox, UnityAction<bool> changed)
    {
        Image graphic = checkbox.AddComponent<Image>();
        DrasavoCheckbox c = checkbox.AddComponent<DrasavoCheckbox>();
        c.targetGraphic = graphic;
        c.onValueChanged.AddListener(changed);
    }

    /// <summary>The note window's text toolbar: style toggles, colour, size (set, up, down, headings), the '@' link and link removal, the text menu, undo and redo.</summary>
    static void FormatBar(StandaloneNoteWindow w)
    {
        FormatButton(w, "Bold", ArkenTextCharacter.FontSettings.Bold, f => f.Pressed);
        FormatButton(w, "Italic", ArkenTextCharacter.FontSettings.Italics, f => f.Pressed);
        FormatButton(w, "Underline", ArkenTextCharacter.FontSettings.Underline, f => f.Pressed);
        FormatButton(w, "Strikethrough", ArkenTextCharacter.FontSettings.StrikeThrough, f => f.Pressed);
        FormatButton(w, "Colour", ArkenTextCharacter.FontSettings.Color, f => f.SelectColour);
        FormatButton(w, "Size", ArkenTextCharacter.FontSettings.Size, f => f.SelectTextSize);
        FormatButton(w, "Link", ArkenTextCharacter.FontSettings.Null, f => f.AddContentLink);
        FormatButton(w, "SizeUp", ArkenTextCharacter.FontSettings.Null, f => f.TextSizeUp);
        FormatButton(w, "SizeDown", ArkenTextCharacter.FontSettings.Null, f => f.TextSizeDown);
        FormatButton(w, "H1", ArkenTextCharacter.FontSettings.Null, f => f.H1);
        FormatButton(w, "H2", ArkenTextCharacter.FontSettings.Null, f => f.H2);
        FormatButton(w, "H3", ArkenTextCharacter.FontSettings.Null, f => f.H3);
        FormatButton(w, "RemoveLinks", ArkenTextCharacter.FontSettings.Null, f => f.RemoveContentLinks);
        FormatButton(w, "TextMenu", ArkenTextCharacter.FontSettings.Null, f => f.OpenRightClickMenu);
        FormatButton(w, "Undo", ArkenTextCharacter.FontSettings.Null, f => f.Undo);
        FormatButton(w, "Redo", ArkenTextCharacter.FontSettings.Null, f => f.Redo);
    }

    /// <summary>The note window's header buttons: the lock, the name (rename), the hover text and the aliases.</summary>
    static void HeaderButtons(StandaloneNoteWindow w)
    {
        w.noteLockBtn.onClick.AddListener(w.ToggleNoteLock);
        w.noteNameText.onClick.AddListener(w.StartNoteRename);
        w.highlightTextBtn.onClick.AddListener(w.ChangeHoverText);
        w.aliasButton.onClick.AddListener(w.ChangeAliases);
    }

    /// <summary>The field drop indicator: a hidden child of the content holder, under the name the window spares when it clears its rows.</summary>
    static void DropIndicator(StandaloneNoteWindow w)
    {
        w.contentDropIndicator.name = "ContentDropIndicator";
        w.contentDropIndicator.SetParent(w.contentHolder, false);
        w.contentDropIndicator.gameObject.SetActive(false);
    }

    static void FormatButton(StandaloneNoteWindow w, string name, ArkenTextCharacter.FontSettings setting, Func<NoteFormattingButton, UnityAction> pressed)
    {
        GameObject go = Child(w.noteFormatBar, name);
        Image image = go.AddComponent<Image>();
        DrasavoButton button = go.AddComponent<DrasavoButton>();
        button.targetGraphic = image;
        NoteFormattingButton f = go.AddComponent<NoteFormattingButton>();
        f.fontSetting = setting;
        f.myImg = image;
        f.noteWindow = w;
        f.buttonText = Child(go, "Text").AddComponent<DrasavoText>();
        if (setting == ArkenTextCharacter.FontSettings.Color) f.colourImg = Child(go, "Swatch").AddComponent<Image>();
        button.onClick.AddListener(pressed(f));
    }

    static GameObject FolderButton<T>(string name) where T : TextButton
    {
        GameObject go = Build<T>(name, b =>
        {
            b.targetGraphic = Child(b.gameObject, "Label").AddComponent<DrasavoText>();
            Child(b.gameObject, "FolderIcon").AddComponent<DrasavoUIImage>();
        }, typeof(MultiMenuHighlight), typeof(MultiSelectable));
        return go;
    }

    static UnityEngine.Object NoteWindow()
    {
        GameObject go = CoreViews.Window("NoteWindow", "note");
        go.SetActive(false);
        StandaloneNoteWindow w = go.AddComponent<StandaloneNoteWindow>();
        Fill(w, 0);
        go.SetActive(true);
        FormatBar(w);
        HeaderButtons(w);
        DropIndicator(w);
        w.noteScroll.gameObject.AddComponent<ScrollRectOverride>();
        w.contentHolder.gameObject.AddComponent<LayoutElement>();
        return go;
    }

    /// <summary>
    /// A rect object holding the script (after the given components), its fields given by set, the
    /// other reference fields filled; also the host's part for the panels a scene holds.
    /// </summary>
    public static GameObject Build<T>(string name, Action<T> set = null, params Type[] before) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // Built inactive, so that a live object's scripts wake with their fields set.
        go.SetActive(false);
        foreach (Type t in before)
        {
            Component c = go.AddComponent(t);
            if (Project(t)) Fill(c, 1);
        }
        T script = go.AddComponent<T>();
        set?.Invoke(script);
        Fill(script, 0);
        // A note field's body passes its clicks to the field (its menu).
        if (script is DrasavoNoteFieldUIBase field)
        {
            field.clickReaders.Add(Child(go, "ClickReader").AddComponent<PassClickToOther>());
            // A field dragged over its top or bottom half is dropped above or below it (a folder's row has its own).
            if (!(script is ArkenNoteFieldUICategory))
                foreach (string n in new[] { "TopDragPoint", "BottomDragPoint" }) Child(go, n).AddComponent<Image>();
            // Its drag point drags the field (to reorder it or move it into a folder).
            MethodInfo drag = typeof(T).GetMethod("CreateDraggable", Type.EmptyTypes);
            if (drag != null)
            {
                DragEventHolder holder = field.mainDragPoint.AddComponent<DragEventHolder>();
                holder.dragEvent = new UnityEvent();
                holder.dragEvent.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), script, drag));
            }
        }
        go.SetActive(true);
        return go;
    }

    /// <summary>The project's classes: the global namespace and Arken's own.</summary>
    static bool Project(Type t)
    {
        return t != null && (t.Namespace == null || t.Namespace.StartsWith("Arken"));
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Gives each unset reference field the project's scripts declare a child of its own named after
    /// the field: a GameObject, a Transform, or the field's component (an Image for a Graphic; under
    /// a Selectable its target graphic, a text for a text button; an input field gets its text, a slider its fill and handle);
    /// lists start empty, art is a blank texture or sprite. A project widget made so is filled in
    /// turn, two levels deep. The note window a field UI points back to is set by its Initialize,
    /// not here.
    /// </summary>
    internal static void Fill(Component c, int depth)
    {
        for (Type type = c.GetType(); Project(type); type = type.BaseType)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                Type t = f.FieldType;
                object current = f.GetValue(c);
                if (current is UnityEngine.Object o ? o != null : current != null) continue;
                object value = null;
                if (t == typeof(GameObject)) value = Child(c.gameObject, f.Name);
                else if (t == typeof(Transform) || t == typeof(RectTransform)) value = Child(c.gameObject, f.Name).transform;
                else if (t == typeof(Texture2D)) value = new Texture2D(1, 1);
                else if (t == typeof(Sprite)) value = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                else if (t == typeof(Graphic)) value = Child(c.gameObject, f.Name).AddComponent<Image>();
                else if (t == typeof(ArkenDropdown)) value = LibraryViews.Dropdown(f.Name, c.transform);
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(StandaloneNoteWindow))
                {
                    GameObject child = Child(c.gameObject, f.Name);
                    // A widget's target graphic.
                    if (typeof(TextButton).IsAssignableFrom(t)) child.AddComponent<DrasavoText>();
                    else if (typeof(Selectable).IsAssignableFrom(t)) child.AddComponent<Image>();
                    Component made = child.AddComponent(t);
                    // An input field's text.
                    if (made is TMP_InputField input) input.textComponent = Child(child, "Text").AddComponent<TextMeshProUGUI>();
                    if (made is Slider slider)
                    {
                        slider.fillRect = Child(child, "Fill").AddComponent<Image>().rectTransform;
                        slider.handleRect = Child(child, "Handle").AddComponent<Image>().rectTransform;
                    }
                    if (Project(t) && depth < 2) Fill(made, depth + 1);
                    value = made;
                }
                else if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType && !t.IsAbstract) value = Activator.CreateInstance(t);
                if (value != null) f.SetValue(c, value);
            }
        }
    }
}
