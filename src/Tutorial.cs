/// <summary>
/// Pairs a TutorialHolder with a completion flag that Complete sets.
/// </summary>
public class Tutorial
{
    public TutorialHolder holder;

    public bool isCompleted;

    public void Complete()
    {
        isCompleted = true;
    }
}
