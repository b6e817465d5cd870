using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Notes
{
    [Collection("Engine")]
    public class DiceTests
    {
        static DicePanel Panel()
        {
            return NotesViews.Build<DicePanel>("DicePanel").GetComponent<DicePanel>();
        }

        // notes-33: dice counted by clicks, a 2D roll with a modifier, the prompt and the history row.
        [Fact]
        public void PanelRoll2D_GivesFacesWithinTheDice_PromptAndHistory()
        {
            NotesScene.Fresh();
            GameObject holder = NotesScene.Prompts();
            DiceRoller roller = NotesScene.Dice();
            roller.SetDiceRoll3D(false);
            DicePanel panel = Panel();
            GameObject d6 = NotesViews.Build<DicePanelDiceUI>("d6", u => { u.dicePanel = panel; u.diceType = "d6"; }, typeof(UnityEngine.UI.Image), typeof(ArkenButton));
            for (int i = 0; i < 3; i++)
                ExecuteEvents.Execute(d6, new PointerEventData(null) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            panel.modifier.text = "2";

            panel.Roll();

            DiceResultCollection roll = Assert.Single(roller.AllRolls);
            Assert.Equal(3, roll.ResultsForDiceType("d6").Count);
            Assert.All(roll.AllResults, r => Assert.InRange(r.Result, 1, 6));
            Assert.Equal(roll.AllResults.Sum(r => r.Result) + 2, roll.TotalResult);
            Assert.Equal("Dice roll result: " + roll.TotalResult, holder.GetComponentInChildren<DicePrompt>().diceResultText.Text);
            Assert.Equal(roll.TotalResult.ToString(), panel.diceResults.GetComponentInChildren<DiceResultCollectionObject>().diceValueText.text);
        }

        // notes-33: a 3D d100 (as its hotkey adds it) is a tens and a units die summing to 1..100; the dice leave after the set duration.
        [Fact]
        public void Percentile3D_RollsTensAndUnits_DiceClearedAfterDuration()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            DiceRoller roller = NotesScene.Dice();
            roller.SetDiceDuration(1f);

            roller.Add3DDice(DeterministicDiceRoller.DiceType.dPercentile100);

            DiceResultCollection roll = Assert.Single(roller.AllRolls);
            Assert.Equal(new[] { "dpercentile10", "dpercentile100" }, roll.AllResults.Select(r => r.DiceType).OrderBy(t => t));
            Assert.InRange(roll.TotalResult, 1, 100);
            Assert.True(roller.AreDiceOnScreen);
            EngineHost.FrameDeltaTime = 0.5f;
            EngineHost.RunFrames(4);
            Assert.False(roller.AreDiceOnScreen);
        }

        // notes-34: the history's details, a reroll of the same dice and modifier, then clearing.
        [Fact]
        public void History_DetailsRerollAndClear()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            DiceRoller roller = NotesScene.Dice();
            roller.SetDiceRoll3D(false);
            DicePanel panel = Panel();
            panel.SetD20Value("2");
            panel.SetD4Value("1");
            panel.modifier.text = "-1";
            panel.Roll();
            DiceResultCollectionObject row = panel.diceResults.GetComponentInChildren<DiceResultCollectionObject>();

            row.ToggleDetailedResults();
            Assert.NotNull(panel.diceResults.GetComponentInChildren<DiceResultListObject>());
            row.RerollDice();

            Assert.Equal(2, roller.AllRolls.Count);
            Assert.Equal(2, roller.AllRolls[1].ResultsForDiceType("d20").Count);
            Assert.Single(roller.AllRolls[1].ResultsForDiceType("d4"));
            Assert.Equal(-1, roller.AllRolls[1].Modifier);

            panel.ClearDiceHistory();
            EngineHost.RunFrame();
            Assert.Empty(roller.AllRolls);
            Assert.Null(panel.diceResults.GetComponentInChildren<DiceResultCollectionObject>());
        }

        // notes-35: the settings go to the config and back into a new roller.
        [Fact]
        public void Settings_KeptInConfig()
        {
            NotesScene.Fresh();
            DiceRoller roller = NotesScene.Dice();
            DicePanel panel = Panel();
            DiceSettingsPanel settings = NotesViews.Build<DiceSettingsPanel>("DiceSettings").GetComponent<DiceSettingsPanel>();

            panel.SetDiceRoll3D(false);
            panel.SetPlayersSeeDice(false);
            settings.SetDiceDuration(2.5f);

            Assert.False(ConfigFileManager.GetVariable("DiceRoll3D", true));
            Assert.False(roller.playerDiceScreen.activeSelf);
            DiceRoller next = NotesScene.Dice();
            Assert.False(next.DiceRoll3D);
            Assert.False(next.PlayersSeeDice);
            Assert.Equal(2.5f, next.DiceDuration);
        }

        // Rules: negative counts become 0, non-numbers are ignored, an unknown single die is a d20.
        [Fact]
        public void Counts_AndUnknownSingleDie()
        {
            NotesScene.Fresh();
            NotesScene.Prompts();
            DiceRoller roller = NotesScene.Dice();
            DicePanel panel = Panel();

            panel.SetD8Value("-4");
            panel.SetD10Value("x");
            roller.RollSingle2DDice("d7");

            Assert.Equal(0, panel.diceVals["d8"]);
            Assert.Equal(0, panel.diceVals["d10"]);
            DiceResult r = Assert.Single(Assert.Single(roller.AllRolls).AllResults);
            Assert.Equal("d20", r.DiceType);
            Assert.InRange(r.Result, 1, 20);
        }
    }
}
