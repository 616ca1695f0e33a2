/// <summary>
/// Subscription lengths run from one week to one year; UNKNOWN is the zero default.
/// </summary>
public enum SubscriptionPeriod
{
	UNKNOWN,
	ONE_WEEK,
	ONE_MONTH,
	THREE_MONTH,
	SIX_MONTH,
	ONE_YEAR
}
