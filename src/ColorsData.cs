/*
 * Serializable data file holding the full list of swatches plus eight palette lists, such as
 * basic, stamp, egg and crayon-sort colors. The palette lists hold strings, and every list starts
 * empty so none is null after construction.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class ColorsData : DataFile
{
    public List<SwatchData> Colors = new List<SwatchData>();

    public List<string> BasicColors = new List<string>();
    public List<string> StampColors = new List<string>();
    public List<string> EggColors = new List<string>();
    public List<string> ColorPopColors = new List<string>();
    public List<string> CrayonSortColors = new List<string>();
    public List<string> ColorBotsColors = new List<string>();
    public List<string> ShapesColors = new List<string>();
    public List<string> LettersColors = new List<string>();
}
