using System.Collections.Generic;

/// <summary>
/// Keeps a subject's observers and tells each of them when the subject changes.
/// </summary>
public abstract class ObservationSubject : ObservationSubjectInterface
{
    List<ObserverInterface> observers = new List<ObserverInterface>();

    public void Attach(ObserverInterface observer)
    {
        this.observers.Add(observer);
    }

    public void Detach(ObserverInterface observer)
    {
        this.observers.Remove(observer);
    }

    public void Notify()
    {
        foreach (var observer in this.observers.ToArray())
            observer.Update(this);
    }
}
