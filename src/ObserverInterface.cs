/// <summary>
/// Receives the subject that changed, which Notify passes as itself.
/// </summary>
public interface ObserverInterface
{
    void Update(ObservationSubjectInterface theChangedSubject);
}
