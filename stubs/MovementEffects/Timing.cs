// Stand-in for More Effective Coroutines (MovementEffects): the callers only import the namespace; nothing of it is called.
namespace MovementEffects
{
    public class Timing
    {
    }
}
