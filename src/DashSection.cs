/*
 * Marks a street section as a spawn template or a prebuilt piece, and as easy or not. Its width is
 * read from the first DashGround child on each access. Prepare gives each house the next wall and
 * door sprites, left to right.
 */
using UnityEngine;
using System.Linq;

public class DashSection : MonoBehaviour
{
	[SerializeField]
    private bool _spawn = true;

    [SerializeField]
    private bool _isEasy = false;

    public bool ShouldSpawn { get { return _spawn; } }
    public bool IsEasy { get { return _isEasy; } }

    public float SectionWidth
    {
        get { return GetComponentInChildren<DashGround>().TotalWidth; }
    }

    public void Prepare(RandomizedSet<Sprite> randomWalls, RandomizedSet<Sprite> randomDoors, bool introMode)
    {
        foreach (House house in GetComponentsInChildren<House>().OrderBy(x => x.transform.position.x))
        {
            var wall = randomWalls.Next();
            var door = randomDoors.Next();
            house.SetSprites(wall, door);
        }
    }
}
