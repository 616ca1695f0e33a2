/*
 * Serializable data file holding the list of letter-word records, created empty.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class LettersData : DataFile
{
    public List<LetterWordData> Words = new List<LetterWordData>();
}
