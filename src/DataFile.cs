/*
 * Serializable base for whole data files, adding an integer Version and a string Tag to the
 * inherited Id.
 */
using System;

[Serializable]
public class DataFile : BaseData
{
    public int Version;
    public string Tag;
}
