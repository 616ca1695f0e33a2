/*
 * Serializable record pairing a word with a sound id, plus the inherited Id.
 */
using System;

[Serializable]
public class LetterWordData : BaseData
{
    public string Word;
    public string SoundId;
}
