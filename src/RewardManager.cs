/*
 * Runs a creativity meter and the rewards it pays out. AddCreativityDust opens the RewardFill
 * dialog to animate the added amount, and FinishMeterFill adds it; reaching FillThreshold hands
 * out the head of a queue of prepared rewards, otherwise the meter is only saved. The queue is
 * topped up to three from a cyclic schedule of inventory types, and each pick reserves a locked
 * item and loads its icon. _ready blocks a new fill until the current one ends, and _endAction
 * gets the outcome once. The meter, the egg count and the last schedule index are mirrored into
 * SaveUtil.Rewards.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using GameTools;
using Red;
using UnityEngine;

/// <summary>
/// One queued or given reward. ScheduleIndex records which schedule slot produced it.
/// </summary>
[Serializable]
public class Reward
{
    public string Id;
    public InvType Type;
    public int Quantity;
    public Sprite Icon;
    public int ScheduleIndex;

    public Reward()
    {
    }

    public Reward(InvType type, string id)
    {
        Type = type;
        Id = id;
        Quantity = 1;
    }

    public override string ToString()
    {
        return Type + ": " + Id + " at schedule index: " + ScheduleIndex;
    }
}

[Serializable]
public class RewardSchedule : DataFile
{
    public List<InvType> RewardTypes;
}


public class RewardManager : ManagerBase
{
    public int FillThreshold;
    public Sprite EggSprite;
    
    int _currentFill;
    int _amountToFill;
    CreativityFillComplete _endAction;

    /// <summary>
    /// Fraction of the meter that is filled; for example, 30 of a threshold of 50 gives 0.6.
    /// </summary>
    public float PercentFill
    {
        get { return ((float) _currentFill/(float) FillThreshold); }
    }

    int _newEggs;
    public int NewEggs { get { return _newEggs; } }

	/// <summary>
	/// False from the start of a fill until it ends, so an overlapping AddCreativityDust call
	/// fails.
	/// </summary>
	bool _ready = true;
	int _targetQueueSize = 3;
	List<InvType> _rewardSchedule;
	/// <summary>
	/// Schedule slot that the next pick reads; it wraps to 0 past the end.
	/// </summary>
	int _nextRewardIndex;
    int _lastRewardIndex;
    public int LastAwardIndex { get { return _lastRewardIndex; } }

	Queue<Reward> _rewardQueue;
	
	bool _active;
	
	/// <summary>
	/// Save data must be read before the next index is set, because that index resumes right after
	/// the last reward given.
	/// </summary>
	public override IEnumerator RunInitialization()
	{
	    yield return RefreshSaveData(false);
        LoadRewardSchedule();
        _nextRewardIndex = _lastRewardIndex + 1;
		
		InitState = InitState.Initialized;

		yield return null;
	}

    public IEnumerator RefreshSaveData(bool refreshFill)
    {
        _newEggs = SaveUtil.Rewards.Eggs;
        _currentFill = SaveUtil.Rewards.CreativityMeter;
        _lastRewardIndex = SaveUtil.Rewards.LastRewardIndex;

        if (refreshFill)
        {
            var rewardFill = Managers.DialogManager.GetDialog<RewardFill_Ctrl>("RewardFillDialog");
            if (rewardFill != null)
                rewardFill.RefreshFill();
        }

        yield return null;
    }

    public override IEnumerator RunSetup()
	{
		// The queue is created here and the queue methods dereference it, so setup must run before
		// the asset load fills it.
		_rewardQueue = new Queue<Reward>();
		InitState = InitState.Complete;
		yield return null;
	}
	
	/// <summary>
	/// Prepares the first rewards before the manager is marked active; until then FillRewardQueue
	/// only runs its callback.
	/// </summary>
	public override IEnumerator RunAssetLoad()
	{
	    yield return FillRewardQueueInternal();
		_active = true;
	}
	
	/// <summary>
	/// Only reloads the schedule; the queue, meter and indices are left as they are.
	/// </summary>
	public override IEnumerator Reset(Action<string> _finished = null)
	{
		Debug.Log("Reset Reward Manager");

		LoadRewardSchedule();
		
		yield return null;
	    if (_finished != null) _finished(string.Empty);
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
	}

	/// <summary>
	/// A missing or empty schedule leaves the list empty.
	/// </summary>
	void LoadRewardSchedule()
	{
		_rewardSchedule = new List<InvType>();
		RewardSchedule schedule = Managers.DataHub.GetData<RewardSchedule>();

		if(schedule != null && schedule.RewardTypes.Count > 0)
		{
			for(int i = 0; i < schedule.RewardTypes.Count; i++)
				_rewardSchedule.Add(schedule.RewardTypes[i]);
		}
	}

    public void AddCreativityDust(CreativityRewardSize size, CreativityFillComplete end)
    {
        AddCreativityDust(GetAmountForSize(size), end);
    }
    
    /// <summary>
    /// When a fill is already running, this callback gets Fail at once and is not stored, so the
    /// running fill keeps its own callback.
    /// </summary>
    public void AddCreativityDust(int amount, CreativityFillComplete end)
    {
        if (!_ready)
        {
            if (end != null) end(CreativityFillReturnType.Fail);
            return;
        }

        _endAction = end;
        FillMeter(amount);
    }

    /// <summary>
    /// Fixed amounts per size. Fill returns what is missing, so a threshold of 50 with 38 filled
    /// gives 12; any other size gives 0.
    /// </summary>
    public int GetAmountForSize(CreativityRewardSize size)
    {
        int amount = 0;
        if (size == CreativityRewardSize.Small)
            amount = 6;
        else if (size == CreativityRewardSize.Medium)
            amount = 15;
        else if (size == CreativityRewardSize.Large)
            amount = 25;
        else if (size == CreativityRewardSize.Fill)
            amount = FillThreshold - _currentFill;
        return amount;
    }

    /// <summary>
    /// The amount is only held here; FinishMeterFill adds it to _currentFill. If the dialog is not
    /// open it is shown first, and the animation starts from FinishShowingMeter.
    /// </summary>
    void FillMeter(int amount)
	{
        _ready = false;
		_amountToFill = amount;
		RewardFill_Ctrl dialog = Managers.DialogManager.GetActiveDialog<RewardFill_Ctrl>("RewardFillDialog");
		if(dialog == null)
		{
			StartCoroutine(Managers.DialogManager.ShowAsync<RewardFill_Ctrl>("RewardFillDialog", "Perspective", 
			(RewardFill_Ctrl ctrl) =>
			{
				ctrl.SetUpFill();
			}, FinishShowingMeter));
		}
		else
		{
			dialog.SetUpFill();
			ShowCreativityParticles(dialog);
		}
			
		Debug.Log("Meter level is: " + _currentFill);
	}

	void FinishShowingMeter(bool success)
	{
	    if (success)
	    {
	        RedTween.Wait(0.25f, () =>
	        {
	            RewardFill_Ctrl dialog = Managers.DialogManager.GetDialog<RewardFill_Ctrl>("RewardFillDialog");
	            ShowCreativityParticles(dialog);
	        });
	    }
	    else
	    {
	        _ready = true;
            PlayEndAction(CreativityFillReturnType.Fail);
	    }
	}

    void ShowCreativityParticles(RewardFill_Ctrl ctrl)
    {
        Debug.Log("Creativity Burst!");

	    if (ctrl != null)
	    {
	        // The dialog's target is the added amount alone as a fraction of the threshold; for
	        // example, 15 of 50 gives 0.3.
	        float fillTo = (float) _amountToFill/(float) FillThreshold;
	        ctrl.FillMeter(fillTo);
	    }
	    else
	    {
	        EndShowingMeter();
	        FinishMeterFill();
	    }
    }

    /// <summary>
    /// Moves the schedule position, saves it and rebuilds the queue from the following slot;
    /// endAction runs once refilling ends.
    /// </summary>
    public void SetLastAwardIndex(int i, Action endAction)
    {
        _lastRewardIndex = i;
        SaveUtil.Rewards.LastRewardIndex = _lastRewardIndex;
        _nextRewardIndex = _lastRewardIndex + 1;
        _rewardQueue.Clear();
        FillRewardQueue(endAction);
    }

    public void FinishMeterFill()
	{
		_currentFill += _amountToFill;
		
		if(_currentFill >= FillThreshold)
		{
			if (_rewardQueue.Count == 0) {
				FillRewardQueue (GiveNextReward);
			} else {
				GiveNextReward ();
	        }
		}
		else
        {
            // Below the threshold, after a one-second wait the meter is hidden, filling is allowed
            // again and the callback gets FillMeter.
            RedTween.Wait(1f, () =>
            {
                Debug.Log("Reward is Completed");
                EndShowingMeter();
                _ready = true;
                PlayEndAction(CreativityFillReturnType.FillMeter);
            });
			
			SaveUtil.Rewards.CreativityMeter = _currentFill;
            Signal.Send(SignalType.CreativityAwarded, (float)_amountToFill);
        }
	}

    /// <summary>
    /// The reward is passed to the open dialog if there is one. With no dialog, FinishGiveReward
    /// runs at the end; otherwise completion waits for a later FinishGiveReward call.
    /// </summary>
    public void GiveNextReward()
    {
        Reward r = _rewardQueue.Dequeue();
        Debug.Log("Giving Reward: " + r);

        PrintNextReward();

        var dialog = Managers.DialogManager.GetDialog<RewardFill_Ctrl>("RewardFillDialog");
        if (dialog != null)
            dialog.GiveReward(r);

        // Eggs are only counted and saved; other types are unlocked by id.
        if (r.Type == InvType.Egg)
        {
            _newEggs += 1;
            SaveUtil.Rewards.Eggs = _newEggs;
        }
        else
        {
            Managers.UnlocksManager.UnlockItem(r.Id, r.Type);
		}

        RewardsRecord rewards = SaveUtil.Rewards;
        // Overflow carries over. For example, with a threshold of 50, a meter of 44 plus 15
        // reaches 59, and the 9 over the threshold stays on the meter.
        _currentFill = _currentFill % FillThreshold;
        rewards.CreativityMeter = _currentFill;
        _lastRewardIndex = r.ScheduleIndex;
        rewards.LastRewardIndex = _lastRewardIndex;

        AnalyticsLogReward(AnalyticsStrings.REWARD_EARNED, r.Type);

        Signal.Send(SignalType.RewardEarned, r.Type);

        if (dialog == null)
            FinishGiveReward(true);
    }

    /// <summary>
    /// contin chooses the outcome once the meter is hidden. True reports RewardContinue; false
    /// reports RewardCancel and moves to the Hatchery location.
    /// </summary>
    public void FinishGiveReward(bool contin)
    {
        Debug.Log("Finished giving reward.");
        _ready = true;

        StartCoroutine(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Rewards));

        EndShowingMeter(b =>
        {
            if (contin)
                PlayEndAction(CreativityFillReturnType.RewardContinue);
            else
            {
                PlayEndAction(CreativityFillReturnType.RewardCancel);
                Managers.LocationManager.GoTo("Hatchery");
            }
        });

    }

    /// <summary>
    /// Drops every queued reward without unlocking it, then refills from the current schedule
    /// position.
    /// </summary>
    public void ResetRewardQueue()
    {
        _rewardQueue.Clear();
        FillRewardQueue(null);
    }

    public void FillRewardQueue(Action endAction)
    {
        if (!_active)
        {
            if (endAction != null) endAction();
            return;
        }

        StartCoroutine(FillRewardQueueInternal(endAction));
    }

    /// <summary>
    /// A failed pick leaves the count unchanged, so the loop keeps adding until the target size is
    /// reached.
    /// </summary>
    IEnumerator FillRewardQueueInternal(Action endAction = null)
    {
        while (_rewardQueue.Count < _targetQueueSize)
        {
            yield return AddRewardToQueue();
        }

        if (endAction != null) endAction();
    }

    /// <summary>
    /// A reward whose icon failed to load is dropped, even though its schedule slot has already
    /// been used.
    /// </summary>
    IEnumerator AddRewardToQueue()
	{
		Reward newReward = PickNextReward();
	    Debug.Log("Loading Reward: " + (_rewardQueue.Count + 1));
		
		Reward r = null;
		yield return LoadRewardIcon(newReward, (reward) => {r = reward;});

		if (r != null && r.Icon != null)
		{
            Debug.Log("ADDED REWARD: " + r + " to the Queue.");
			_rewardQueue.Enqueue(r);
		}
		else
		{
			Debug.LogWarning("Icon failed to load for Reward: " + r);
		}
	}

    /// <summary>
    /// Skips schedule slots whose type the unlocks manager cannot unlock. Eggs need no reservation;
    /// other types reserve a locked item, and the method returns null when none is available.
    /// </summary>
    private Reward PickNextReward()
    {
        Reward nextReward = new Reward();
        GetNextRewardType(ref nextReward);

        //If we don't have any left to unlock, or there in no more rewards of this current type, pick again.
        while (!Managers.UnlocksManager.CanUnlockType(nextReward.Type))
        {
            Debug.LogWarning("Could not unlock reward of type: " + nextReward.Type + " at index: " + _lastRewardIndex);
            GetNextRewardType(ref nextReward);
        }

        if (nextReward.Type == InvType.Egg)
        {
            nextReward.Id = "Egg";
        }
        else
        {
            Managers.UnlocksManager.ReserveLockedReward(ref nextReward);

            if (string.IsNullOrEmpty(nextReward.Id))
            {
                return null;
            }
        }

        Debug.Log("Picked Reward: " + nextReward.Id + " of type: " + nextReward.Type + " from reward index: " + nextReward.ScheduleIndex);

        return nextReward;
    }

    public void UnlockQueue()
    {
        //"Use" the left over rewards in the queue (save their IDs as unlocked). 
        while (_rewardQueue.Count > 0)
        {
            Reward r = _rewardQueue.Dequeue();
            Managers.UnlocksManager.UnlockItem(r.Id, r.Type);
        }
    }

    public delegate void RewardDelegate(Reward reward);
    
    /// <summary>
    /// A null reward is picked again once per frame until one is found. end gets null when the page
    /// or the thumbnail name is missing; otherwise it gets the reward once all loads finish, even
    /// if its icon stayed null.
    /// </summary>
    public IEnumerator LoadRewardIcon(Reward reward, RewardDelegate end)
    {
        while (reward == null)
        {
            Debug.LogWarning("Reward could not be picked, Try again.");
            reward = PickNextReward();
            yield return null;
        }

        CoroutineJoin votron = new CoroutineJoin(this);

		if (reward.Type == InvType.Page)
		{
			ColoringPage ColorPage = Managers.ArtOrganizer.GetPage(reward.Id);

            if (ColorPage == null)
            {
                if(end != null)
                    end(null);
                yield break;
            }

			yield return Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(ColorPage.Thumb, false,
				(Texture2D tex) =>
				{
					if (tex != null)
					{
						Sprite icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
						reward.Icon = icon;
					}
				});
		}
		else
		{
			string thumbName = Managers.Inventory.GetThumbnailNameForInventory(reward.Type, reward.Id);
			if (string.IsNullOrEmpty(thumbName))
			{
				Debug.LogWarning("Count not find Thumbnail Icon name for Reward: " + reward);
				if (end != null)
					end(null);
				yield break;

			}

			// An egg still needs the thumbnail name lookup above to succeed, although EggSprite is
			// used as its icon.
			if (reward.Type == InvType.Egg)
			{
				reward.Icon = EggSprite;
			} else
			{
				BaseData data = new BaseData(reward.Id);
				Managers.Inventory.LoadSpriteForData(thumbName, data, votron,
					(Sprite sprite) =>
					{
						reward.Icon = sprite;
					});
			}
		}

        yield return votron.WaitForAll();

        if (end != null) end(reward);
    }

    /// <summary>
    /// Resets an out-of-range index to 0, reads that slot and advances with wrap-around. For
    /// example, with four types, index 3 yields slot 3 and the next index becomes 0.
    /// </summary>
    void GetNextRewardType(ref Reward reward)
	{
		if (_nextRewardIndex >= _rewardSchedule.Count || _nextRewardIndex < 0)
		{
			_nextRewardIndex = 0;
		}

		InvType t = _rewardSchedule[_nextRewardIndex];
        reward.ScheduleIndex = _nextRewardIndex;
		++_nextRewardIndex;
		if(_nextRewardIndex >= _rewardSchedule.Count)
			_nextRewardIndex = 0;

        reward.Type = t;

	}

    /// <summary>
    /// Logs the head of the queue; a null head is dequeued instead of printed.
    /// </summary>
    public void PrintNextReward()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("NEXT REWARD:");
        if (_rewardQueue.Count > 0)
        {
            var nextReward = _rewardQueue.Peek();
            if(nextReward != null)
                s.AppendLine(_rewardQueue.Peek().ToString());
            else
                _rewardQueue.Dequeue();
        }
        else
        {
            s.AppendLine("None! Reward Queue is Empty.");
        }
        s.AppendLine("Current Queue Size: " + _rewardQueue.Count);
        Debug.Log(s);
    }

    void AnalyticsLogReward(string eventName, InvType rewardType)
    {
        var dict = new Dictionary<string, object>();
        dict.Add(AnalyticsStrings.type, rewardType.ToString());
        Managers.AnalyticsManager.AddSessionParameters(dict);
        Managers.AnalyticsManager.LogEvent(eventName, dict);
    }

    public void UseEgg()
    {
        _newEggs -= 1;
        SaveUtil.Rewards.Eggs = _newEggs;
        InvType rewardType = InvType.Egg;
        AnalyticsLogReward(AnalyticsStrings.REWARD_USED, rewardType);
    }

    /// <summary>
    /// Calls the stored callback once and clears it, so later calls do nothing until a new fill
    /// stores another.
    /// </summary>
    void PlayEndAction(CreativityFillReturnType type)
    {
        if (_endAction != null)
            _endAction(type);

        _endAction = null;
    }

    /// <summary>
    /// The callback is dropped when there is no location or it is inactive. The dialog is hidden
    /// unless the current location shows the reward meter, in which case the callback runs at once
    /// with true.
    /// </summary>
    void EndShowingMeter(DialogTransitionDelegate end=null)
    {
        LocationController location = Managers.LocationManager.CurrentLocation;
        if (location == null || location.IsInactive)
            end = null;

        if (location == null || !location.ShowRewardMeter)
            Managers.DialogManager.Hide("RewardFillDialog", end);
        else if (end != null)
            end(true);
    }
}
