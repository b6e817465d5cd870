/*
 * Gives each standard die its own method with no parameters so UI buttons can call it. Each one
 * goes through RollDice, which asks the shared DiceRoller to add a 3D die of that type.
 */
using UnityEngine;
using TMPro;
using static DeterministicDiceRoller;

public class DiceWidget : MonoBehaviour      
{
	public void OpenFullPanel() {
		InputManager.ExternalHotkeyPress("Menu - Live Play - Dice");
	}

	public void RollDice(DiceType diceType) {
		DiceRoller.instance.Add3DDice(diceType);
	}

	public void RollD4() {
		RollDice(DiceType.d4);
	}

	public void RollD6() {
		RollDice(DiceType.d6);
	}

	public void RollD8() {
		RollDice(DiceType.d8);
	}

	public void RollD10() {
		RollDice(DiceType.d10);
	}

	public void RollD12() {
		RollDice(DiceType.d12);
	}

	public void RollD20() {
		RollDice(DiceType.d20);
	}

	public void RollD100() {
		RollDice(DiceType.dPercentile100);
	}
}
