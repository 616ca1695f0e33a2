/*
 * Static shortcuts to the record sections of the save file held by the save manager; each getter
 * reads through on every call, so it follows whichever save file is loaded at that moment.
 */
using GameTools;

public static class SaveUtil
{
    public static SessionRecord Session
    {
        get { return Managers.SaveManager.SaveFile.Session; }
    }

    public static RewardsRecord Rewards
    {
        get { return Managers.SaveManager.SaveFile.Rewards; }
    }

    public static TrophiesRecord Trophies
    {
        get { return Managers.SaveManager.SaveFile.Trophies; }
    }

    public static OnboardingRecord Onboarding
    {
        get { return Managers.SaveManager.SaveFile.Onboarding; }
    }

    public static GamesRecord Games
    {
        get { return Managers.SaveManager.SaveFile.Games; }
    }
}
