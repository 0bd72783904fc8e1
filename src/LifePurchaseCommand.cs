/*
 * Spends gems on lives. With enough gems, it lowers the balance by the price and adds the lives
 * through PlayerLife, which notifies its observers; otherwise it only logs, and nothing changes.
 */
using UnityEngine;

/// <summary>
/// Buys lives with gems.
/// </summary>
public class LifePurchaseCommand
{
    [Inject]
    public PlayerLife playerLife { get; set; }

    [Inject]
    public DatabaseManager databaseManager { get; set; }

    public void Execute(int amount, int gemAmount)
    {
        var gem = this.databaseManager.GetGem();
        if (gem < gemAmount)
        {
            Debug.Log("Not enough gems: " + amount + " lives cost " + gemAmount + ", the player has " + gem);
            return;
        }

        this.databaseManager.SetGem(gem - gemAmount);
        this.playerLife.Add(amount);
    }
}
