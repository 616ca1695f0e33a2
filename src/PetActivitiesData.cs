/*
 * Serializable data file holding the list of pet activity records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class PetActivitiesData : DataFile
{
    public List<PetActivityData> Activities = new List<PetActivityData>();
}
