/*
 * Edits three colours for one die type: the body, the text and the result. Each is stored in the
 * config under "Dice-" plus the type name plus a suffix. Enabling shows the stored values. Each
 * Begin method opens its selector with the stored colour and a default, and the matching callback
 * writes the chosen colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDiceColourOptions : MonoBehaviour
{
    public DeterministicDice.diceTypeList diceType;

    public DrasavoText heading;

    public DrasavoColourSelector diceColourSelector;
    public DrasavoColourSelector textColourSelector;
    public DrasavoColourSelector resultColourSelector;

    void OnEnable()
    {
        heading.Text = diceType.ToString();
        // Blue, black and red are the defaults when a key is absent. The same defaults are
        // repeated in each Begin method, so a change must be made in both places.
        diceColourSelector.ExternalSetColour(ConfigFileManager.GetVariable("Dice-" + diceType + "-Colour", Color.blue));
        textColourSelector.ExternalSetColour(ConfigFileManager.GetVariable("Dice-" + diceType + "-TextColour", Color.black));
        resultColourSelector.ExternalSetColour(ConfigFileManager.GetVariable("Dice-" + diceType + "-ResultColour", Color.red));
    }

    public void BeginSetDiceColour()
    {
        diceColourSelector.SelectColour(SetDiceColour, ConfigFileManager.GetVariable("Dice-" + diceType + "-Colour", Color.blue), Color.blue);
    }
    void SetDiceColour(Color c)
    {
        ConfigFileManager.SetConfigVariable("Dice-" + diceType + "-Colour", c);
    }

    public void BeginSetTextColour()
    {
        textColourSelector.SelectColour(SetTextColour, ConfigFileManager.GetVariable("Dice-" + diceType + "-TextColour", Color.black), Color.black);
    }
    void SetTextColour(Color c)
    {
        ConfigFileManager.SetConfigVariable("Dice-" + diceType + "-TextColour", c);
    }

    public void BeginSetResultColour()
    {
        resultColourSelector.SelectColour(SetResultColour, ConfigFileManager.GetVariable("Dice-" + diceType + "-ResultColour", Color.red), Color.red);
    }
    void SetResultColour(Color c)
    {
        ConfigFileManager.SetConfigVariable("Dice-" + diceType + "-ResultColour", c);
    }
}
