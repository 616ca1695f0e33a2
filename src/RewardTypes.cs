/// <summary>
/// How much creativity dust a finished activity earns; RewardManager.GetAmountForSize turns it into
/// an amount, and Fill fills the meter.
/// </summary>
public enum CreativityRewardSize
{
	Small,
	Medium,
	Large,
	Fill
}

/// <summary>
/// How a creativity fill ended: it failed, it only filled the meter, or the meter was full and the
/// reward was taken (continue) or turned down (cancel).
/// </summary>
public enum CreativityFillReturnType
{
	Fail,
	FillMeter,
	RewardContinue,
	RewardCancel
}

/// <summary>Called once when the creativity meter has finished filling.</summary>
public delegate void CreativityFillComplete(CreativityFillReturnType type);

/// <summary>The kinds of badge a map zone can show.</summary>
public enum BadgeType
{
	/// <summary>A number, given as the badge text.</summary>
	Count
}
