// Stand-in for I2 Localization (I2.Loc): the callers only import the namespace; nothing of it is called.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}
