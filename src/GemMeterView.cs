using strange.extensions.mediation.impl;
using UnityEngine;
using TMPro;

/// <summary>
/// Shows the player's gem balance.
/// </summary>
public class GemMeterView : View
{
    [Inject]
    public DatabaseManager databaseManager { get; set; }

    [SerializeField]
    TextMeshProUGUI txtGem;

    protected override void Start()
    {
        base.Start();

        this.ExecutePendingAnimationIfAny();
    }

    public void SetVisible(bool value)
    {
        gameObject.SetActive(value);
    }

    /// <summary>
    /// Shows a change of the balance that is not on screen yet.
    /// </summary>
    public void ExecutePendingAnimationIfAny()
    {
        this.txtGem.text = this.databaseManager.GetGem().ToString();
    }
}
