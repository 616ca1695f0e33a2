/*
 * Aggregates a player's save data into five section records and tracks whether anything needs
 * writing. Its own dirty flag combines with each section's flag in IsDirty, and
 * FinishWriteToDevice clears them all once written. Merge reconciles the onboarding, rewards,
 * trophies and games sections against a server copy and reports which side needs updating.
 */
using System;
using UnityEngine;
using System.Text;
using GameTools;
using UnityEngine.UI;

using Firebase.Database;


[System.Serializable]
public class EvmevanSaveFile {
	// General
	public string PlayerId; // Used to identify which child this relates to.
	public string PlayerName;

    
    private bool _dirty;


	// Sections
	public SessionRecord Session;
    public RewardsRecord Rewards;
    public TrophiesRecord Trophies;
    public OnboardingRecord Onboarding;
    public GamesRecord Games;

	// Constructor
	public EvmevanSaveFile(string memberId)
	{
		PlayerId = memberId;
		PlayerName = "Child";
        // Starting dirty makes IsDirty true for a new file until FinishWriteToDevice runs.
        _dirty = true;
        Session = new SessionRecord();
        Rewards = new RewardsRecord();
        Onboarding = new OnboardingRecord();
        Trophies = new TrophiesRecord();
        Games = new GamesRecord();

        // Seeds a new player with 3 eggs and a last reward index of -1; both setters also mark
        // Rewards dirty.
        Rewards.Eggs = 3;
        Rewards.LastRewardIndex = -1;
    }

    public bool IsDirty
    {
        get
        {
            return _dirty || Rewards.IsDirty || Session.IsDirty || Trophies.IsDirty || Onboarding.IsDirty || Games.IsDirty;
        }
    }

    public void FinishWriteToDevice()
	{
        _dirty = false;

        Rewards.Clean(); Session.Clean(); Trophies.Clean(); Onboarding.Clean(); Games.Clean();
	}

    /// <summary>
    /// Session takes no part in the merge. A section reports serverChanged when the local copy
    /// holds newer or extra data, and localChanged when it pulled server data in. The results are
    /// ORed, so one changed section is enough for either flag, and any local change keeps the file
    /// dirty.
    /// </summary>
    public void Merge(EvmevanSaveFile serverData, out bool serverChanged, out bool localChanged, ref StringBuilder log)
    {
        serverChanged = false;
        localChanged = true;

        bool onboardingServerChanged;
        bool onboardingLocalChanged;
        Onboarding.Merge(serverData.Onboarding, out onboardingServerChanged, out onboardingLocalChanged, ref log);

        bool rewardsServerChanged;
        bool rewardsLocalChanged;
        Rewards.Merge(serverData.Rewards, out rewardsServerChanged, out rewardsLocalChanged, ref log);
        
        bool trophyServerChanged;
        bool trophyLocalChanged;
        Trophies.Merge(serverData.Trophies, out trophyServerChanged, out trophyLocalChanged, ref log);

        bool gameServerChanged;
        bool gameLocalChanged;
        Games.Merge(serverData.Games, out gameServerChanged, out gameLocalChanged, ref log);

        serverChanged = onboardingServerChanged || rewardsServerChanged || trophyServerChanged || gameServerChanged;
        localChanged = onboardingLocalChanged || rewardsLocalChanged || trophyLocalChanged || gameLocalChanged;

        _dirty = _dirty || localChanged;
    }

    public void MarkDirty()
    {
        _dirty = true;
    }

    public void RemoveRecord(string record)
    {

    }
}
