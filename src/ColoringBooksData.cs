/*
 * Serializable data file, with Version and Tag from DataFile, that holds the list of coloring
 * books.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class ColoringBooksData : DataFile
{
    public List<ColoringBookData> Books = new List<ColoringBookData>();
}
