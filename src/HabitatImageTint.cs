/*
 * Keeps a sprite choice and a color choice as a "sprite,color" index pair. ApplySpawnSettings
 * parses the pair and applies both to Image, and GenerateObjectData writes the same pair back into
 * the object's saved data.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class HabitatImageTint : EnvObject
{
    public List<Sprite> Sprites;
    public List<Color> Colors;
    public SpriteRenderer Image;

    int _spriteIndex;
    int _colorIndex;
    //Parse Settings
    public override void ApplySpawnSettings(string settings)
    {
        string[] split = settings.Split(',');
        // Any input other than exactly two parts shows the first sprite and color, and the stored
        // indices stay unchanged.
        if(split.Length != 2)
        {
            Debug.Log("Settings are not formatted Correctly: " + settings);
            Image.sprite = Sprites[0];
            Image.color = Colors[0];
            return;
        }

        _spriteIndex = Utils.StringToInt(split[0], 0);
        // An index at or past the list size resets to 0. For example, "5,1" with three sprites
        // gives sprite 0 and color 1.
        if(_spriteIndex >= Sprites.Count)
            _spriteIndex = 0;

        _colorIndex = Utils.StringToInt(split[1], 0);
        if(_colorIndex >= Colors.Count)
            _colorIndex = 0;

        Image.sprite = Sprites[_spriteIndex];
        Image.color = Colors[_colorIndex];
    }

    //Generate Data
    public override HabitatObjectData GenerateObjectData()
    {
        // The saved string has the same "sprite,color" form that ApplySpawnSettings reads back.
        string spawnerData = _spriteIndex.ToString() + "," + _colorIndex.ToString();

        HabitatObjectData data = new HabitatObjectData(Container.gameObject.name, MoveTarget.transform.localPosition, MoveTarget.transform.localEulerAngles, spawnerData, BelongsToSpawnSet, SpawnerSource);
        return data;
    }
}
