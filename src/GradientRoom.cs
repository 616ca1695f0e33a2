/*
 * Colors a room made of gradient sprite points and three bands of squares (floor, curve and wall),
 * with each square taking a random color from its band's palette. Two station indices, left and
 * right, name the outgoing and incoming palettes. PickNew*Colors loads random targets into one
 * side, ChangeColor blends all sprites from left to right, and SetTo*Colors or EndColorChange copy
 * one side onto the other. Stations 0 to 4 map to game sections, whose RoomColor comes from
 * Managers.Game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Red;

public class GradientRoom : MonoBehaviour
{
    /// <summary>
    /// The renderers in each entry all take the room gradient's color at that entry's Location.
    /// </summary>
    public List<GradPoint> GradPoints;
    public RoomSquares FloorSquares;
    public RoomSquares CurveSquares;
    public RoomSquares WallSquares;

    public float ColorShiftIntarval;

    /// <summary>
    /// Station numbers for the left and right palettes, resolved through GeRoomColorForStation.
    /// </summary>
    private int _leftColor;
    private int _rightColor;

    private float _timer;
    private bool _active;
    private bool _busy;

    // Use this for initialization
    void Start ()
    {
        
    }

    // Update is called once per frame
    void Update ()
    {
    }

    void OnDestroy()
    {
        RedTween.KillTweensWithTag("color");
    }

    /// <summary>
    /// Paints station 0, the COLORING section, at once, which also fills the squares' left color
    /// lists that later steps index into.
    /// </summary>
    public void Initialize()
    {
        SetColorInstant(0);
        _leftColor = 0;
        _rightColor = 0;
        _active = true;
    }

    /// <summary>
    /// Stores random target colors for the left side only; nothing is repainted until ChangeColor
    /// or SetToLeftColors runs. An unmapped station returns early and leaves _leftColor unchanged.
    /// </summary>
    public void PickNewLeftColors(int station)
    {
        RoomColor room = GeRoomColorForStation(station);
        if(room == null)
        {
            return;
        }

        _leftColor = station;

        FloorSquares.SetTargetColors(room.LowLight, room.LowDark, true);
        CurveSquares.SetTargetColors(room.MidLight, room.MidDark, true);
        WallSquares.SetTargetColors(room.UpperLight, room.UpperDark, true);
    }

    public void PickNewRightColors(int station)
    {
        RoomColor room = GeRoomColorForStation(station);
        if (room == null)
        {
            return;
        }

        _rightColor = station;

        FloorSquares.SetTargetColors(room.LowLight, room.LowDark, false);
        CurveSquares.SetTargetColors(room.MidLight, room.MidDark, false);
        WallSquares.SetTargetColors(room.UpperLight, room.UpperDark, false);
    }

    /// <summary>
    /// Snaps the gradient points and squares to the left side and copies it onto the right, so a
    /// ChangeColor that follows shows the same colors at any value. The squares' left lists must
    /// already hold one color per square.
    /// </summary>
    public void SetToLeftColors()
    {
        RoomColor room = GeRoomColorForStation(_leftColor);
        if(room != null)
        {
            for (int j = 0; j < GradPoints.Count; j++)
            {
                for (int i = 0; i < GradPoints[j].Point.Count; i++)
                {
                    GradPoints[j].Point[i].color = room.Grad.Evaluate(GradPoints[j].Location);
                }
            }
        }

        FloorSquares.SetToLeftColor();
        CurveSquares.SetToLeftColor();
        WallSquares.SetToLeftColor();

        _rightColor = _leftColor;
    }

    /// <summary>
    /// Mirror of SetToLeftColors: the right side is shown and then copied onto the left.
    /// </summary>
    public void SetToRightColors()
    {
        RoomColor room = GeRoomColorForStation(_rightColor);
        if (room != null)
        {
            for (int j = 0; j < GradPoints.Count; j++)
            {
                for (int i = 0; i < GradPoints[j].Point.Count; i++)
                {
                    GradPoints[j].Point[i].color = room.Grad.Evaluate(GradPoints[j].Location);
                }
            }
        }

        FloorSquares.SetToRightColor();
        CurveSquares.SetToRightColor();
        WallSquares.SetToRightColor();

        _leftColor = _rightColor;
    }

    /// <summary>
    /// Returns without changing anything when the scheme is unmapped. Otherwise it paints the
    /// points and gives each square a random palette color, storing those colors on the left side
    /// only.
    /// </summary>
    public void SetColorInstant(int colorScheme)
    {
        RoomColor room = GeRoomColorForStation(colorScheme);
        if (room == null)
        {
            return;
        }

        for (int j = 0; j < GradPoints.Count; j++)
        {
            for (int i = 0; i < GradPoints[j].Point.Count; i++)
            {
                GradPoints[j].Point[i].color = room.Grad.Evaluate(GradPoints[j].Location);
            }
        }

        _leftColor = colorScheme;
        _rightColor = colorScheme;

        FloorSquares.SetColor(room.LowLight, room.LowDark);
        CurveSquares.SetColor(room.MidLight, room.MidDark);
        WallSquares.SetColor(room.UpperLight, room.UpperDark);
    }

    /// <summary>
    /// A val of 0 shows the left station and 1 shows the right; Color.Lerp clamps val to 0..1, so
    /// 0.25 gives each point a color a quarter of the way from left to right. The squares blend
    /// their stored per-square colors the same way. If either station is unmapped, nothing is
    /// painted.
    /// </summary>
    public void ChangeColor(float val)
    {
        RoomColor leftRoom  = GeRoomColorForStation(_leftColor);
        RoomColor rightRoom = GeRoomColorForStation(_rightColor);
        if (leftRoom == null || rightRoom == null)
        {
            return;
        }

        for (int j = 0; j < GradPoints.Count; j++)
        {
            for (int i = 0; i < GradPoints[j].Point.Count; i++)
            {
                Color leftColor = leftRoom.Grad.Evaluate(GradPoints[j].Location);
                Color rightColor = rightRoom.Grad.Evaluate(GradPoints[j].Location);
                Color pointColor = Color.Lerp(leftColor, rightColor, val);
                GradPoints[j].Point[i].color = pointColor;
            }
        }

        FloorSquares.ChangeColor(val);
        CurveSquares.ChangeColor(val);
        WallSquares.ChangeColor(val);
    }

    /// <summary>
    /// Commits the right side as the new left once a blend is over, and resets the timer and busy
    /// flag.
    /// </summary>
    private void EndColorChange()
    {
        FloorSquares.EndChangeColor();
        CurveSquares.EndChangeColor();
        WallSquares.EndChangeColor();

        _leftColor = _rightColor;

        _timer = 0;
        _busy = false;
    }

    /// <summary>
    /// Maps 0 to COLORING, 1 to PETS, 2 to LAB, 3 to LEARNING and 4 to ARCADE; any other number
    /// looks up GameSection.NONE. Returns null when Managers.Game has no info for the section.
    /// </summary>
    private RoomColor GeRoomColorForStation(int station)
    {
        GameSection section = GameSection.NONE;
        switch (station)
        {
            case 0:
            {
                section = GameSection.COLORING;
                break;
            }
            case 1:
            {
                section = GameSection.PETS;
                break;
            }
            case 2:
            {
                section = GameSection.LAB;
                break;
            }
            case 3:
            {
                section = GameSection.LEARNING;
                break;
            }
            case 4:
            {
                section = GameSection.ARCADE;
                break;
            }
        }

        RoomColor retval = null;

        GameSectionInfo info = Managers.Game.GetGameSectionInfo(section);
        if (info != null)
        {
            retval = info.RoomColor;
        }

        return retval;
    }
}

/// <summary>
/// Holds left and right colors for one band; each list is index-aligned with LightSquares or
/// DarkSquares.
/// </summary>
[Serializable]
public class RoomSquares
{
    public List<SpriteRenderer> LightSquares = new List<SpriteRenderer>();
    public List<SpriteRenderer> DarkSquares = new List<SpriteRenderer>();

    private List<Color> LightLeftColors = new List<Color>();
    private List<Color> DarkLeftColors  = new List<Color>();

    private List<Color> LightRightColors = new List<Color>();
    private List<Color> DarkRightColors  = new List<Color>();

    /// <summary>
    /// With ints, Random.Range excludes the upper bound, so each pick lies in 0..Count-1; an empty
    /// palette throws as soon as any square exists.
    /// </summary>
    public void SetColor(List<Color> lights, List<Color> darks)
    {
        LightLeftColors.Clear();
        DarkLeftColors.Clear();

        for (int i = 0; i < LightSquares.Count; i++)
        {
            Color col = lights[UnityEngine.Random.Range(0, lights.Count)];
            LightLeftColors.Add(col);
            LightSquares[i].color = col;
        }
        for (int i = 0; i < DarkSquares.Count; i++)
        {
            Color col = darks[UnityEngine.Random.Range(0, darks.Count)];
            DarkSquares[i].color = col;
            DarkLeftColors.Add(col);
        }
    }

    /// <summary>
    /// Shows the stored left colors and copies them to the right lists; the left lists need at
    /// least one entry per square.
    /// </summary>
    public void SetToLeftColor()
    {
        LightRightColors.Clear();
        DarkRightColors.Clear();

        for (int i = 0; i < LightSquares.Count; i++)
        {
            LightSquares[i].color = LightLeftColors[i];
            LightRightColors.Add(LightLeftColors[i]);
        }
        for (int i = 0; i < DarkSquares.Count; i++)
        {
            DarkSquares[i].color = DarkLeftColors[i];
            DarkRightColors.Add(DarkLeftColors[i]);
        }
    }

    public void SetToRightColor()
    {
        LightLeftColors.Clear();
        DarkLeftColors.Clear();

        for (int i = 0; i < LightSquares.Count; i++)
        {
            LightSquares[i].color = LightRightColors[i];
            LightLeftColors.Add(LightRightColors[i]);
        }
        for (int i = 0; i < DarkSquares.Count; i++)
        {
            DarkSquares[i].color = DarkRightColors[i];
            DarkLeftColors.Add(DarkRightColors[i]);
        }
    }

    /// <summary>
    /// Same random picking as SetColor, but the colors go only into the chosen side's lists and no
    /// renderer changes.
    /// </summary>
    public void SetTargetColors(List<Color> lights, List<Color> darks, bool left)
    {
        if (left)
        {
            LightLeftColors.Clear();
            DarkLeftColors.Clear();

            for (int i = 0; i < LightSquares.Count; i++)
            {
                Color col = lights[UnityEngine.Random.Range(0, lights.Count)];
                LightLeftColors.Add(col);
            }
            for (int i = 0; i < DarkSquares.Count; i++)
            {
                Color col = darks[UnityEngine.Random.Range(0, darks.Count)];
                DarkLeftColors.Add(col);
            }
        }
        else
        {
            LightRightColors.Clear();
            DarkRightColors.Clear();

            for (int i = 0; i < LightSquares.Count; i++)
            {
                Color col = lights[UnityEngine.Random.Range(0, lights.Count)];
                LightRightColors.Add(col);
            }
            for (int i = 0; i < DarkSquares.Count; i++)
            {
                Color col = darks[UnityEngine.Random.Range(0, darks.Count)];
                DarkRightColors.Add(col);
            }
        }
    }

    /// <summary>
    /// Both sides need at least as many colors as there are squares, e.g. after SetColor plus a
    /// right-side SetTargetColors.
    /// </summary>
    public void ChangeColor(float val)
    {
        for (int i = 0; i < LightSquares.Count; i++)
        {
            Color col = Color.Lerp(LightLeftColors[i], LightRightColors[i], val);
            LightSquares[i].color = col;
        }
        for (int i = 0; i < DarkSquares.Count; i++)
        {
            Color col = Color.Lerp(DarkLeftColors[i], DarkRightColors[i], val);
            DarkSquares[i].color = col;
        }
    }

    /// <summary>
    /// Replaces the left lists with copies of the right ones, so the next blend starts from the
    /// colors just reached.
    /// </summary>
    public void EndChangeColor()
    {
        LightLeftColors.Clear();
        DarkLeftColors.Clear();

        for (int i = 0; i < LightRightColors.Count; i++)
        {
            LightLeftColors.Add(LightRightColors[i]);
        }

        for (int i = 0; i < DarkRightColors.Count; i++)
        {
            DarkLeftColors.Add(DarkRightColors[i]);
        }
    }
}

[Serializable]
public class GradPoint
{
    /// <summary>
    /// Sampling time on the room's Unity Gradient, where 0 is the gradient's start and 1 its end.
    /// </summary>
    public float Location;
    public List<SpriteRenderer> Point = new List<SpriteRenderer>();
}
