/// <summary>
/// The player's saved balances; lives start full at five.
/// </summary>
public class DatabaseManager
{
    int gem;

    int life = 5;

    public int GetGem()
    {
        return this.gem;
    }

    public void SetGem(int value)
    {
        this.gem = value;
    }

    public int GetLife()
    {
        return this.life;
    }

    public void SetLife(int value)
    {
        this.life = value;
    }
}
