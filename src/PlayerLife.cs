/// <summary>
/// The player's lives, stored in the database; observers hear of every change.
/// </summary>
public class PlayerLife : ObservationSubject
{
    [Inject]
    public DatabaseManager databaseManager { get; set; }

    public int GetCount()
    {
        return this.databaseManager.GetLife();
    }

    public void Add(int amount)
    {
        this.databaseManager.SetLife(this.GetCount() + amount);
        this.Notify();
    }
}
