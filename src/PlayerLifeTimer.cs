using System;

/// <summary>
/// The refill of the next life: started when a life is lost, stopped when the refill runs out.
/// </summary>
public class PlayerLifeTimer : ObservationSubject
{
    public enum State
    {
        START,
        STOP
    }

    [Inject]
    public PlayerLife playerLife { get; set; }

    State state = State.STOP;

    int life;

    DateTime time;

    public void Start(DateTime started)
    {
        this.life = this.playerLife.GetCount();
        this.time = started;
        this.state = State.START;
        this.Notify();
    }

    /// <summary>
    /// The refill ran out: one life is added, and while lives are under five the next refill
    /// starts now.
    /// </summary>
    public void Stop()
    {
        this.state = State.STOP;
        this.playerLife.Add(1);
        this.Notify();

        if (this.playerLife.GetCount() < 5)
        {
            this.Start(DateTime.Now);
        }
    }

    public State GetState()
    {
        return this.state;
    }

    public int GetLife()
    {
        return this.life;
    }

    public DateTime GetTime()
    {
        return this.time;
    }
}
