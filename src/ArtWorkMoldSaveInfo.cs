/*
 * Serializable artwork save record that adds mold cast data to the base artwork fields.
 */
using System;
using UnityEngine;

[Serializable]
public class ArtWorkMoldSaveInfo : ArtWorkSaveInfo
{
	public MoldMakerCastData MoldData;
	
	public ArtWorkMoldSaveInfo(string id, long date, Sprite thumb, ArtType type)
		: base (id, date, thumb, type)
	{
		
	}
}
