/*
 * Serializable base record holding a string Id; the parameterless constructor leaves Id null.
 */
using System;

[Serializable]
public class BaseData
{
    public string Id;

    public BaseData() { }

    public BaseData(string id)
    {
        Id = id;
    }
}
