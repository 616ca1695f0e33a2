/// <summary>
/// Pairs an action with an optional target and its utility score; CompareTo orders decisions by
/// ascending score, so a sorted list ends with the best one.
/// </summary>
public class ActionDecision : System.IComparable<ActionDecision>
{
    public CharacterAction Action;
    public ActionTarget Target;
    public float Score;

    public ActionDecision(CharacterAction action, ActionTarget target, float score)
    {
        Action = action;
        Target = target;
        Score = score;
    }

    public int CompareTo(ActionDecision other)
    {
        return Score.CompareTo(other.Score);
    }
}
