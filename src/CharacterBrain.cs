using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks actions from the decisions ActionDeciders add. It re-thinks on a timed loop and on
/// reaction and investigate signals. Traits refill each frame only while enabled.
/// </summary>
public class CharacterBrain : MonoBehaviour
{
	public Character Character;
	public Vector2 ChangeWaitRange;
	public Vector2 WaitRange;
	public List<CharacterTrait> Traits = new List<CharacterTrait>();
	public List<ActionDecider> ActionDeciders = new List<ActionDecider>();
	public BrainDebugger BrainDebugger;

	Coroutine _thinkCoroutine;
	float _lastChangeTime;

	ReactInfo _reactInfo = null;
	InvestigateInfo _investigateInfo = null;

	CharacterAction _currentAction;
	int _actionChangeId;
	bool _actionPending;

	bool _enabled = true;

	List<ActionDecision> _potentialActions = new List<ActionDecision>();

	void Start()
	{
		// Replaces any inspector value with the sibling component.
		Character = GetComponent<Character>();

		AddListeners();

		foreach (CharacterTrait trait in Traits)
		{
			trait.Init();
		}

		foreach (ActionDecider decider in ActionDeciders)
		{
			decider.Init(this);
		}

		// wait a little bit to make sure all actions have been set
		WaitAndDoCallback(0.1f, () =>
		{
			// start thinking
			_thinkCoroutine = StartCoroutine(ThinkCoroutine());
		});
	}

	void OnDestroy()
	{
		RemoveListeners();
	}

	void AddListeners()
	{
		// Every listener added here must be removed in OnDestroy.
		Signal.AddListener<ReactInfo>(SignalType.TriggerReaction, OnTriggerReaction, true);
		Signal.AddListener<InvestigateInfo>(SignalType.TriggerInvestigate, OnTriggerInvestigate, true);
	}

	void RemoveListeners()
	{
		Signal.RemoveListener<ReactInfo>(SignalType.TriggerReaction, OnTriggerReaction);
		Signal.RemoveListener<InvestigateInfo>(SignalType.TriggerInvestigate, OnTriggerInvestigate);
	}

	void Update()
	{
		if (!_enabled)
		{
			return;
		}

		UpdateTraits();
		UpdateAction();
	}

	public void SetEnabled(bool enabled)
	{
		// enabled component if needed
		// (sometimes brain is disabled via the drag system, so
		// we need to re-enable it even if it's already disabled.)
		if (enabled && !isActiveAndEnabled)
		{
			// Disabling leaves the component enabled and only clears _enabled, so Update returns
			// early.
			this.enabled = enabled;
		}

		_enabled = enabled;

		if (_currentAction != null)
		{
			_currentAction.SetEnabled(enabled);
		}

		if (enabled)
		{
			// pick action immediately
			bool immediate = true;
			ChooseAction(immediate);
		}
	}

	public bool IsEnabled()
	{
		return _enabled;
	}

	public void ChooseAction(bool immediate = false)
	{
		if (!_enabled)
		{
			return;
		}

		if (Character == null)
		{
			// must have been destroyed
			return;
		}

		// can't choose action if current one 
		// is not interruptible
		if (_currentAction != null &&
			!_currentAction.Interruptible())
		{
			return;
		}

		// The list is rebuilt for every choice. Deciders fill it through AddPotentialDecision.
		ClearPotentialDecisions();
				
		// action deciders add choices to the potential list
		foreach (ActionDecider decider in ActionDeciders)
		{
			decider.GeneratePotentialDecisions();
		}

		ActionDecision bestDecision = GetBestPotentialAction();
		if (bestDecision == null)
		{
			return;
		}
		SetAction(bestDecision);
	}

	public ActionDecision GetBestPotentialAction()
	{
		// With no decisions this returns null, and the current action keeps running.
		if (_potentialActions.Count == 0)
		{
			return null;
		}

		// BrainDecisions are sorted by Priority, so take the last one
		// (with highest priority)
		int lastIndex = _potentialActions.Count - 1;
		ActionDecision bestDecision = _potentialActions[lastIndex];

		// BrainDebugger is used without a check, so it must be assigned.
		BrainDebugger.LogChoice(bestDecision, _potentialActions);

		return bestDecision;
	}

	IEnumerator ThinkCoroutine()
	{
		bool thinking = true;

		while (thinking)
		{
			// SetActionInternal also moves _lastChangeTime, so an action started by a signal
			// pushes the next think later.
			_lastChangeTime = Time.time;

			ChooseAction();

			// wait until next change time determined by WaitRange
			float waitTime = Random.Range(WaitRange.x, WaitRange.y);
			// Wakes half a second early: with waitTime 3 the loop ends after 2.5 s. Below 0.5 s
			// there is no grace.
			float graceTime = 0.5f;

			// make sure graceTime isn't negative
			if (waitTime - graceTime < 0)
			{
				graceTime = 0;
			}

			while (Time.time - _lastChangeTime < waitTime - graceTime)
			{
				// don't let it wait too long (Mathf.Clamp may be overkill)
				float thisWait = Mathf.Clamp(waitTime - (Time.time - _lastChangeTime), 0, waitTime);
				yield return new WaitForSeconds(thisWait);
			}

			// always let at least one frame pass between thinks
			yield return null;
		}
	}

	void SetAction(ActionDecision decision)
	{
		// No immediate flag is passed, so decisions always begin after a random ChangeWaitRange
		// delay.
		SetAction(decision.Action, decision.Target);
	}

	public void SetAction(CharacterAction action, ActionTarget target, bool immediate = false)
	{
		if (!_enabled)
		{
			return;
		}

		// tell current action that we're done (unless a pending change already ended it)
		if (_currentAction != null && !_actionPending)
		{
			_currentAction.End();
		}

		_actionChangeId++;
		int changeId = _actionChangeId;

		// prepare new action
		action.SetTarget(target);

		if (immediate)
		{
			_actionPending = false;
			SetActionInternal(action);
		}
		else
		{
			// incorporate wait time in changeWaitRange
			float changeWait = Random.Range(ChangeWaitRange.x, ChangeWaitRange.y);

			// The old action has already ended, but it stays _currentAction and keeps getting
			// UpdateAction until this callback runs.
			_actionPending = true;
			WaitAndDoCallback(changeWait, () =>
			{
				// a later SetAction replaces this pending change
				if (changeId != _actionChangeId)
				{
					return;
				}
				_actionPending = false;
				SetActionInternal(action);
			});
		}
	}

	void SetActionInternal(CharacterAction action)
	{
		_currentAction = action;
		_currentAction.Begin(Character);
		_lastChangeTime = Time.time;
	}

	public void UpdateAction()
	{
		if (!_enabled)
		{
			return;
		}

		if (_currentAction != null)
		{
			_currentAction.UpdateAction();
		}
	}

	public void AddPotentialDecision(ActionDecision decision)
	{
		// Relies on ActionDecision's comparison to keep the list sorted ascending, so the best
		// decision is last. A decision that compares equal to one already present is dropped.
		// ~foundIndex is the insertion point.
		int foundIndex = _potentialActions.BinarySearch(decision);
		if (foundIndex < 0)
		{
			_potentialActions.Insert(~foundIndex, decision);
		}
	}

	void ClearPotentialDecisions()
	{
		_potentialActions.Clear();
	}

	CharacterTrait FindTrait(TraitType type)
	{
		foreach (CharacterTrait trait in Traits)
		{
			if (trait.Type == type)
			{
				return trait;
			}
		}

		return null;
	}

	public float GetTraitValue(TraitType traitType)
	{
		// A missing trait reads as 0.
		float traitValue = 0;
		CharacterTrait trait = FindTrait(traitType);
		if (trait != null)
		{
			traitValue = trait.GetValue();
		}
		return traitValue;
	}

	public void SetTraitValue(TraitType traitType, float value)
	{
		CharacterTrait trait = FindTrait(traitType);
		if (trait != null)
		{
			// SetValue clamps again, so values stay within 0..1.
			value = Mathf.Clamp01(value);

			trait.SetValue(value);
		}
	}

	void UpdateTraits()
	{
		foreach (CharacterTrait trait in Traits)
		{
			trait.UpdateValue();
		}
	}

	public ReactInfo GetReactInfo()
	{
		return _reactInfo;
	}

	public void ClearReactInfo()
	{
		_reactInfo = null;
	}

	public InvestigateInfo GetInvestigateInfo()
	{
		return _investigateInfo;
	}

	public void ClearInvestigateInfo()
	{
		_investigateInfo = null;
	}

	// wait before executing callback
	public void WaitAndDoCallback(float wait, System.Action callback)
	{
		StartCoroutine(WaitAndDoCallbackCoroutine(wait, callback));
	}

	IEnumerator WaitAndDoCallbackCoroutine(float wait, System.Action callback)
	{
		// wait
		yield return new WaitForSeconds(wait);

		// do callback
		callback();
	}

	void OnTriggerReaction(ReactInfo reactInfo)
	{
		// A null Target means every character hears the signal. Otherwise only that character
		// does.
		if (reactInfo.Target != null &&
			reactInfo.Target != Character)
		{
			return;
		}

		// A null Source means there is no range limit.
		if (reactInfo.Source != null)
		{
			float dist = Vector3.Distance(
				reactInfo.Source.position,
				Character.transform.position);

			if (dist > reactInfo.Range)
			{
				// too far away, so don't trigger
				return;
			}
		}

		// Stays set until ClearReactInfo. A later signal replaces it.
		_reactInfo = reactInfo;

		SetTraitValue(TraitType.REACTIVE, 1);

		// decide what to do right away
		bool immediate = false;
		ChooseAction(immediate);
	}

	void OnTriggerInvestigate(InvestigateInfo info)
	{
		if (info.TargetCharacter != null &&
			info.TargetCharacter != Character)
		{
			return;
		}

		if (info.Source != null)
		{
			float dist = Vector3.Distance(
				info.Source.position,
				Character.transform.position);

			if (dist > info.Range)
			{
				// too far away, so don't trigger
				return;
			}
		}

		// react to general location ping
		// only some of the time
		float locationRespondChance = 0.4f;
		// Random.value above 0.4 rejects the ping, so about 60% of location pings are ignored. A
		// signal aimed at a character always passes.
		bool isLocationPing = (info.TargetCharacter == null);
		if (isLocationPing &&
			Random.value > locationRespondChance)
		{
			return;
		}

		_investigateInfo = info;

		SetTraitValue(TraitType.CURIOUS, 1);

		// decide what to do right away
		bool immediate = false;
		ChooseAction(immediate);
	}
}
