using UnityEngine;

public class RaidAmbientZombieGenerator : AmbientZombieGenerator
{
	protected override void Update()
	{
	}

	/// <summary>
	/// Updates each new zombie once on creation because this generator's own Update does nothing.
	/// </summary>
	protected override void OnZombieCreated(UnitBase zombie)
	{
		// need to use zombie.UpdateEntity() because our DT per cycle will be double that of our AmbientZombieGenerator.Update()
		// these cycles aren't occurring at the same times
		zombie.UpdateEntity();
	}
}
