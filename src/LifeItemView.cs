/*
 * Shop entry that shows a life amount and a gem price set in the inspector, and on selection
 * passes both to the injected purchase command.
 */
using strange.extensions.mediation.impl;
using TMPro;

public class LifeItemView : View
{
    [Inject]
    public LifePurchaseCommand lifePurchaseCommand { get; set; }

    public TextMeshProUGUI txtLifeAmount;

    public TextMeshProUGUI txtGemAmount;

    public int amount;

    public int gemAmount = 0;

    protected override void Start()
    {
        txtLifeAmount.text = "x " + amount.ToString();
        txtGemAmount.text = gemAmount.ToString();
    }

    public void OnItemSelected()
    {
        lifePurchaseCommand.Execute(amount, gemAmount);
    }
}
