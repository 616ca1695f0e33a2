/*
 * Serializable DataFile subclass carrying a debug email and password as public strings.
 */
using UnityEngine;

[System.Serializable]
public class EditorData : DataFile
{
	public string DebugEmail;
	public string DebugPass;
}
