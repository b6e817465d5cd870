using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Arken.Core.WindowFrameTests;

namespace Tests.Arken.Core
{
    /// <summary>The settings panels under the side menu's settings tabs, and the first-run offer, in the running main scene.</summary>
    public class SettingsPanelTests : ToolkitFolder
    {
        internal static CartographerTierMenuActivation Menu => Object.FindObjectOfType<CartographerTierMenuActivation>();

        /// <summary>Starts the main scene (see DropFormerScenesHandlers).</summary>
        void Start(string settings = "FirstTimeAccessibilityNew=0\n")
        {
            StartMainScene(settings);
            DropFormerScenesHandlers();
        }

        /// <summary>
        /// The side menu and its tabs hook static events they never leave, so the handlers of former
        /// tests' (destroyed) scenes, and of a second side menu, are dropped, as a new program run has none.
        /// </summary>
        internal static void DropFormerScenesHandlers()
        {
            var menu = Menu;
            foreach (System.Type type in new[] { typeof(InputManager), typeof(SwapTabsWithGroup) })
                foreach (System.Reflection.FieldInfo f in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                    if (f.GetValue(null) is System.Delegate d)
                        f.SetValue(null, System.Delegate.Combine(System.Array.FindAll(d.GetInvocationList(),
                            h => !(h.Target is Object o) || (o != null && !(o is CartographerTierMenuActivation other && other != menu)))));
        }

        /// <summary>Opens a side menu entry as its hotkey (or an Arkenbar or URI link) does.</summary>
        internal static T OpenPanel<T>(string entry, SwapTabsWithGroup tab) where T : Component
        {
            InputManager.ExternalHotkeyPress(entry);
            EngineHost.RunFrames(2);
            Assert.True(tab.objs[0].activeInHierarchy);
            return tab.objs[0].GetComponentInChildren<T>();
        }

        internal static void Type(DrasavoInputField field, string text)
        {
            Click(field.gameObject);
            field.text = text;
            field.DeactivateInputField();
        }

        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.RunFrame();
            Input.SetKey(key, false);
            EngineHost.RunFrames(2);
        }

        /// <summary>
        /// The accessibility panel shows the stored settings; its fields keep valid
        /// values only; its dyslexic font switch changes the font of the UI's texts; UI size,
        /// middle mouse mode and the selection fade are applied and stored.
        /// </summary>
        [Fact]
        public void AccessibilityPanelShowsAndStoresSettings()
        {
            Start("FirstTimeAccessibilityNew=0\nDyslexicFont=1\n");
            var panel = OpenPanel<AccessibilitySettingsPanel>("Menu - Settings - Accessibility", Menu.t2SettingsAccessibility);
            EngineHost.RunFrame();
            Assert.True(panel.dyslexicFontToggle.isOn);
            Assert.Equal(0.33f.ToString("F2"), panel.doubleClickTiming.text);

            Type(panel.doubleClickTiming, "0.5");
            Type(panel.doubleClickTiming, "0");
            Type(panel.doubleClickTiming, "slow");
            Assert.Equal(0.5f, InputManager.DoubleClickTiming);
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("DoubleClickTiming", 0f));
            Type(panel.clickDragThreshold, "12");
            Type(panel.clickDragThreshold, "-3");
            Assert.Equal(12, EventSystem.current.pixelDragThreshold);
            Assert.Equal(12, ConfigFileManager.GetVariable("ClickDragThreshold", 0));

            DrasavoText label = panel.GetComponentInChildren<DrasavoText>();
            Assert.NotNull(FontReference.instance.dyslexicFont);
            Assert.Same(FontReference.instance.dyslexicFont, label.font);
            Click(panel.dyslexicFontToggle.gameObject);
            Assert.False(ConfigFileManager.GetVariable("DyslexicFont", true));
            Assert.Same(FontReference.instance.standardFont, label.font);

            var uiSize = Child(panel.gameObject, "UISize").GetComponent<ArkenDropdown>();
            uiSize.value = 0;
            Assert.Equal(0.5f, UISettings.UIPercentage);
            Assert.Equal(0, ConfigFileManager.GetVariable("UISize", -1));
            panel.middleMouseOption.value = 2;
            Assert.Equal(2, MapOptions.middleMouseMode);
            Click(panel.selectionFadeEffectToggle.gameObject);
            Assert.False(UISettings.selectionFadeEffect);
            Assert.False(ConfigFileManager.GetVariable("SelectionFadeEffect", true));
            UISettings.selectionFadeEffect = true;
        }

        /// <summary>The side menus' collapse buttons show once they are made collapsible; a button and the hotkeys collapse and expand them, kept in config.</summary>
        [Fact]
        public void SideMenusCollapseByButtonAndHotkey()
        {
            Start();
            var sides = ExpandContractSideMenu.instance;
            GameObject t1Button = Child(sides.t1CollapseArrow.gameObject, "CollapseMenuButton");
            Assert.False(t1Button.activeSelf);
            var panel = OpenPanel<AccessibilitySettingsPanel>("Menu - Settings - Accessibility", Menu.t2SettingsAccessibility);
            Click(Child(panel.gameObject, "SideMenusCollapsible"));
            Assert.True(t1Button.activeSelf);
            Assert.True(ConfigFileManager.GetVariable("SideMenusCollapsible", false));

            Click(t1Button);
            EngineHost.RunFrames(12);
            Assert.True(sides.t1Collapsed);
            Assert.Equal(120f * UISettings.UIPercentage, sides.sideMenuT1.sizeDelta.x, 2);
            Assert.True(ConfigFileManager.GetVariable("T1MenuCollapsed", false));
            InputManager.ExternalHotkeyPress("Toggle T2 Menu");
            EngineHost.RunFrames(12);
            Assert.True(sides.t2Collapsed);
            Assert.True(ConfigFileManager.GetVariable("T2MenuCollapsed", false));
            InputManager.ExternalHotkeyPress("Open T2 Menu");
            EngineHost.RunFrames(12);
            Assert.Equal(400f * UISettings.UIPercentage, sides.sideMenuT2.sizeDelta.x, 2);
        }

        /// <summary>On the first run a yes/no offer opens once; Y answers yes and opens the accessibility settings; it is not asked again.</summary>
        [Fact]
        public void FirstRunOfferOpensTheAccessibilitySettings()
        {
            Start("");
            var prompt = Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
            Assert.StartsWith("Welcome to the Quavobex Toolkit!", prompt.promptText.Text);
            Press(KeyCode.Y);
            Assert.True(prompt == null);
            Assert.False(ConfigFileManager.GetVariable("FirstTimeAccessibilityNew", true));
            Assert.True(Menu.t2SettingsAccessibility.objs[0].activeInHierarchy);
        }

        /// <summary>The first-run offer's No button answers no: nothing opens, and the offer is not made again.</summary>
        [Fact]
        public void FirstRunOfferNoButtonDeclines()
        {
            Start("");
            var prompt = Object.FindObjectOfType<YesNoPrompt>();
            Click(Child(prompt.gameObject, "No"));
            EngineHost.RunFrames(2);
            Assert.True(prompt == null);
            Assert.False(ConfigFileManager.GetVariable("FirstTimeAccessibilityNew", true));
            Assert.False(Menu.t2SettingsAccessibility.objs[0].activeInHierarchy);
        }

        /// <summary>Texts follow the language in config; the language chosen in the settings is saved and announced.</summary>
        [Fact]
        public void LanguageChosenInTheSettingsIsSaved()
        {
            Resources.Load("Languages/Localisation");
            Resources.Register("Languages/Localisation", () => new TextAsset("English\tDeutsch\nSettings\tEinstellungen\n"));
            Start("FirstTimeAccessibilityNew=0\nLanguage=Deutsch\n");
            Assert.Equal("Einstellungen", LocalisationManager.Translation("Settings"));
            Assert.Equal("Unknown", LocalisationManager.Translation("Unknown"));
            var language = OpenPanel<LanguageSettingsPanel>("Menu - Settings - Accessibility", Menu.t2SettingsAccessibility);
            Assert.Equal(1, language.languageDropdown.value);

            string heard = null;
            StringEvent onChanged = l => heard = l;
            LocalisationManager.OnLanguageChanged += onChanged;
            try { language.languageDropdown.value = 0; }
            finally { LocalisationManager.OnLanguageChanged -= onChanged; }
            Assert.Equal("English", heard);
            Assert.Equal("English", ConfigFileManager.GetVariable("Language"));
            Assert.Equal("Settings", LocalisationManager.Translation("Settings"));
        }

        /// <summary>The performance panel shows the stored limits; a frame limit under 10 typed in is raised to 10, applied and saved.</summary>
        [Fact]
        public void FramerateLimitIsAtLeastTenAppliedAndSaved()
        {
            Start("FirstTimeAccessibilityNew=0\nMaxFramerate=30\n");
            var panel = OpenPanel<QualitySettingsPanel>("Menu - Settings - Performance", Menu.t2SettingsQuality);
            Assert.Equal("30", panel.framerateInput.text);
            Type(panel.framerateInput, "5");
            Assert.Equal("10", panel.framerateInput.text);
            Assert.Equal(10, Application.targetFrameRate);
            Assert.Equal(10, ConfigFileManager.GetVariable("MaxFramerate", 0));
        }

        /// <summary>The notes settings' auto-link switches and minimum length are stored; the length keeps at least 1 and ignores what is no number.</summary>
        [Fact]
        public void AutoLinkSettingsAreStored()
        {
            Start();
            var panel = Child(Menu.t2SettingsNotes.objs[0], "AutoLinkSettings");
            InputManager.ExternalHotkeyPress("Menu - Settings - Notes");
            EngineHost.RunFrames(2);
            var ambience = Child(panel, "AutoLink-AmbiencePreset").GetComponent<SetAutoLinkSetting>();
            Assert.False(ambience.myToggle.isOn);
            Click(ambience.myToggle.gameObject);
            Assert.True(ConfigFileManager.GetVariable("AutoLink-AmbiencePreset", false));
            Assert.True(AutoLink.ContentTypeEnabled(ArkenIndexItem.ContentType.AmbiencePreset));
            var firstOnly = Child(panel, "AutoLink-NONE").GetComponent<SetAutoLinkSetting>();
            bool before = AutoLink.FindFirstLinkOnly;
            Click(firstOnly.myToggle.gameObject);
            Assert.Equal(!before, AutoLink.FindFirstLinkOnly);
            Click(firstOnly.myToggle.gameObject);

            var minimum = Child(panel, "AutoLink-MinContentLength").GetComponent<SetAutoLinkInt>();
            Assert.Equal("3", minimum.myInput.text);
            Type(minimum.myInput, "0");
            Assert.Equal("1", minimum.myInput.text);
            Assert.Equal(1, ConfigFileManager.GetVariable("AutoLink-MinContentLength", 3));
            Type(minimum.myInput, "many");
            Assert.Equal(1, AutoLink.MinimumContentLength);
            AutoLink.SetMinimumContentLength(3);
            Click(ambience.myToggle.gameObject);
        }
    }
}
