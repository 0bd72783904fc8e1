using strange.extensions.mediation.impl;
using TMPro;

/// <summary>
/// One booster bundle tile; the shop showing it sets its amount and gem price.
/// </summary>
public class BoosterItemView : View
{
    public TextMeshProUGUI txtAmount;

    public TextMeshProUGUI txtGemAmount;

    public void SetAmount(int amount)
    {
        txtAmount.text = "x " + amount.ToString();
    }

    public void SetGemAmount(int gemAmount)
    {
        txtGemAmount.text = gemAmount.ToString();
    }
}
