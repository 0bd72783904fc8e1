/// <summary>
/// A subject that keeps observers and tells them when it changes.
/// </summary>
public interface ObservationSubjectInterface
{
    void Attach(ObserverInterface observer);

    void Detach(ObserverInterface observer);

    void Notify();
}
