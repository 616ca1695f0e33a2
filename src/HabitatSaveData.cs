/*
 * Serializable habitat save record holding placed objects and touchables in two lists. The
 * constructor reassigns both, so a new instance starts empty. Print logs only the Objects list,
 * one per line.
 */
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;

[Serializable]
public class HabitatSaveData : DataFile
{
    public List<HabitatObjectData> Objects = new List<HabitatObjectData>();
    public List<HabitatTouchableData> Touchables = new List<HabitatTouchableData>();
    
    public HabitatSaveData() : base()
    {
        Objects = new List<HabitatObjectData>();
        Touchables = new List<HabitatTouchableData>();
    }

    public void Print()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("---- Habitat Save Data ----");
        for (int i = 0; i < Objects.Count; i++)
        {
            sb.AppendLine("    " + Objects[i].ToString() );
        }

        Debug.Log(sb.ToString());
    }
}
