using System;
using System.Collections.Generic;


//************************************
// A collection of pairs of PetIds, and which Habitat they are currently in
//************************************
[Serializable]
public class PetHabitatAssignments : DataFile
{
	public List<PetHabitatAssignment> Assignments = new List<PetHabitatAssignment>();
}

[Serializable]
public class PetHabitatAssignment
{
	/// <summary>
	/// Pet and habitat ids are plain strings; nothing here checks that they exist.
	/// </summary>
	public string PetId;
	public string HabitatId;
}
