// Stand-in for the SickDev command system (SickDev.CommandSystem): the callers only import the namespace; nothing of it is called.
namespace SickDev.CommandSystem
{
    public class Command
    {
    }
}
