using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>Dice from the started Toolkit: the dice widget and the Live Play dice tab it opens.</summary>
    public partial class NotesStartTests
    {
        /// <summary>Starts with the dice widget shown (the widget settings' choice kept in the config).</summary>
        void StartWithDiceWidget()
        {
            StartWith(() => ConfigFileManager.SetConfigVariable("WidgetActive-Dice", true));
        }

        /// <summary>The dice tab, opened by the dice widget's button.</summary>
        static DicePanel DiceTab()
        {
            Click(WidgetManager.instance.diceWidget.transform.Find("OpenFullPanel").gameObject);
            EngineHost.RunFrames(2);
            DicePanel panel = Object.FindObjectOfType<DicePanel>();
            Assert.True(panel.gameObject.activeInHierarchy);
            return panel;
        }

        static GameObject Die(DicePanel panel, string die) => panel.transform.Find(die).gameObject;

        // Dice counted by clicks on the tab, a 2D roll with a typed modifier, the prompt and the history row.
        [Fact]
        public void DiceCountedByClicksRollIn2DWithTheTypedModifier()
        {
            StartWithDiceWidget();
            DicePanel panel = DiceTab();
            Click(panel.roll3DToggle.gameObject);
            Assert.False(DiceRoller.instance.DiceRoll3D);

            for (int i = 0; i < 3; i++)
                Click(Die(panel, "d6"));
            Type(panel.modifier, "2");
            Click(panel.transform.Find("RollButton").gameObject);
            EngineHost.RunFrames(2);

            DiceResultCollection roll = Assert.Single(DiceRoller.instance.AllRolls);
            Assert.Equal(3, roll.ResultsForDiceType("d6").Count);
            Assert.Equal(roll.AllResults.Count, roll.AllResults.Count(r => r.DiceType == "d6"));
            Assert.All(roll.AllResults, r => Assert.InRange(r.Result, 1, 6));
            Assert.Equal(roll.AllResults.Sum(r => r.Result) + 2, roll.TotalResult);
            Assert.Equal("Dice roll result: " + roll.TotalResult, GameObject.FindGameObjectWithTag("MessagePromptHolder").GetComponentInChildren<DicePrompt>().diceResultText.Text);
            Assert.Equal(roll.TotalResult.ToString(), panel.diceResults.GetComponentInChildren<DiceResultCollectionObject>().diceValueText.text);
        }

        // The widget's d100 rolls a 3D tens and units die summing to 1..100; they leave after the duration set on the tab.
        [Fact]
        public void TheWidgetsD100RollsTensAndUnitsThatLeaveAfterTheSetDuration()
        {
            StartWithDiceWidget();
            DiceTab();
            Object.FindObjectOfType<DiceSettingsPanel>().diceDurationSlider.value = 1f;

            Click(WidgetManager.instance.diceWidget.transform.Find("D100").gameObject);

            DiceResultCollection roll = Assert.Single(DiceRoller.instance.AllRolls);
            Assert.Equal(new[] { "dpercentile10", "dpercentile100" }, roll.AllResults.Select(r => r.DiceType).OrderBy(t => t));
            Assert.InRange(roll.TotalResult, 1, 100);
            Assert.True(DiceRoller.instance.AreDiceOnScreen);
            Assert.Equal(1f, ConfigFileManager.GetVariable("DiceDuration", 0f));
            EngineHost.FrameDeltaTime = 0.5f;
            EngineHost.RunFrames(4);
            Assert.False(DiceRoller.instance.AreDiceOnScreen);
        }

        // A 3D die rolled by its hotkey stays until the tab's clear button (shown while dice are out) takes it away;
        // a 2D hotkey rolls one die of its type.
        [Fact]
        public void HotkeysRollOneDieAndTheClearButtonTakesThe3DDiceAway()
        {
            StartWithDiceWidget();
            DicePanel panel = DiceTab();

            InputManager.ExternalHotkeyPress("Roll3D - d12");
            EngineHost.RunFrame();
            Assert.True(panel.clear3DDiceBtn.activeSelf);
            Click(panel.clear3DDiceBtn);
            Assert.False(DiceRoller.instance.AreDiceOnScreen);
            InputManager.ExternalHotkeyPress("Roll2D - d8");

            Assert.Equal(new[] { "d12", "d8" }, DiceRoller.instance.AllRolls.Select(r => Assert.Single(r.AllResults).DiceType));
            Assert.All(DiceRoller.instance.AllRolls, r => Assert.InRange(r.TotalResult, 1, r.AllResults[0].DiceType == "d8" ? 8 : 12));
        }

        // A widget die after a 2D panel roll rolls that one die; the panel's chosen dice stay.
        [Fact]
        public void AWidgetDieAfterAPanelRollRollsJustThatDie()
        {
            StartWithDiceWidget();
            DicePanel panel = DiceTab();
            Click(panel.roll3DToggle.gameObject);
            for (int i = 0; i < 3; i++)
                Click(Die(panel, "d8"));
            Click(panel.transform.Find("RollButton").gameObject);

            Click(WidgetManager.instance.diceWidget.transform.Find("D20").gameObject);

            Assert.Equal("d20", Assert.Single(DiceRoller.instance.AllRolls.Last().AllResults).DiceType);
            Assert.Equal(new[] { 3, 0 }, new[] { panel.diceVals["d8"], panel.diceVals["d20"] });
        }

        // A history row's details, a reroll of the same dice and modifier, then the history cleared.
        [Fact]
        public void AHistoryRowShowsItsDetailsRerollsAndIsCleared()
        {
            StartWithDiceWidget();
            DicePanel panel = DiceTab();
            Click(panel.roll3DToggle.gameObject);
            Click(Die(panel, "d20"));
            Click(Die(panel, "d20"));
            Click(Die(panel, "d4"));
            Type(panel.modifier, "-1");
            Click(panel.transform.Find("RollButton").gameObject);
            DiceResultCollectionObject row = panel.diceResults.GetComponentInChildren<DiceResultCollectionObject>();

            Click(row.myText.gameObject);
            Assert.NotNull(panel.diceResults.GetComponentInChildren<DiceResultListObject>());
            Click(row.transform.Find("RerollButton").gameObject);

            Assert.Equal(2, DiceRoller.instance.AllRolls.Count);
            Assert.Equal(2, DiceRoller.instance.AllRolls[1].ResultsForDiceType("d20").Count);
            Assert.Single(DiceRoller.instance.AllRolls[1].ResultsForDiceType("d4"));
            Assert.Equal(-1, DiceRoller.instance.AllRolls[1].Modifier);

            Click(panel.transform.Find("ClearHistoryButton").gameObject);
            EngineHost.RunFrame();
            Assert.Empty(DiceRoller.instance.AllRolls);
            Assert.Null(panel.diceResults.GetComponentInChildren<DiceResultCollectionObject>());
        }

        // The tab's options go to the config and the roller.
        [Fact]
        public void TheDiceOptionsAreKeptInTheConfig()
        {
            StartWithDiceWidget();
            DicePanel panel = DiceTab();
            DiceSettingsPanel settings = Object.FindObjectOfType<DiceSettingsPanel>();

            bool seen = DiceRoller.instance.PlayersSeeDice, above = DiceRoller.instance.DiceRollAboveUI;

            Click(panel.roll3DToggle.gameObject);
            Click(panel.playersSeeDiceRoll.gameObject);
            Click(settings.diceRollAboveUIToggle.gameObject);
            settings.diceDurationSlider.value = 2.5f;

            Assert.False(ConfigFileManager.GetVariable("DiceRoll3D", true));
            Assert.Equal(!seen, ConfigFileManager.GetVariable("DicePlayerVisible", seen));
            Assert.Equal(!seen, DiceRoller.instance.playerDiceScreen.activeSelf);
            Assert.Equal(!above, ConfigFileManager.GetVariable("DiceRollAboveUI", above));
            Assert.Equal(2.5f, ConfigFileManager.GetVariable("DiceDuration", 0f));
        }

        // A right click takes one die off but never below none; a count typed after a shift-click is taken, a negative one is none.
        [Fact]
        public void DiceCountsNeverGoBelowNone()
        {
            StartWithDiceWidget();
            DicePanel panel = DiceTab();
            void ShiftClick(string die, string count)
            {
                Input.SetKey(KeyCode.LeftShift, true);
                EngineHost.RunFrame();
                Click(Die(panel, die));
                Input.SetKey(KeyCode.LeftShift, false);
                EngineHost.RunFrame();
                Answer(count);
            }

            ShiftClick("d10", "5");
            ShiftClick("d8", "-4");
            ExecuteEvents.Execute(Die(panel, "d10"), new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.Execute(Die(panel, "d12"), new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);

            Assert.Equal(new[] { 4, 0, 0 }, new[] { panel.diceVals["d10"], panel.diceVals["d8"], panel.diceVals["d12"] });
            Assert.Equal("4", panel.d10Count.Text);
            Click(panel.transform.Find("ClearAllDiceButton").gameObject);
            Assert.Equal("0", panel.d10Count.Text);
        }
    }
}
