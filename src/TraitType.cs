/// <summary>
/// Trait kinds; SLEEPY has value 0, so it is what an unset field holds.
/// </summary>
public enum TraitType
{
	SLEEPY,
	RESTLESS,
	CURIOUS,
	PLAYFUL,
	REACTIVE
}
