using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Spawns at most one random background prop as a child when created, and destroys it with this
/// component.
/// </summary>
public class IceCreamBG : MonoBehaviour
{
  [ Range(0, 100) ]
  public int SpawnChance;
  public IceCreamBGObj[] Objects;

  private GameObject _object;
  // area to spawn objects
  private Vector2 _spawnSize = new Vector2(20, 18);

  void Awake()
  {
    SpawnObject();
  }

  void OnDestroy()
  {
    if (_object != null)
    {
      Destroy(_object);
    }
  }

  void SpawnObject()
  {
    // Nothing spawns when Objects is empty. SpawnChance is a 0-100 percentage.
    if (Objects.Length > 0)
    {
      if (MathUtils.RandomChance(SpawnChance))
      {
        // randomize bg objects
        List<IceCreamBGObj> ObjList = new List<IceCreamBGObj>(Objects);

        // Each pass drops every candidate that fails its own SpawnChance roll. Passes repeat until
        // exactly one is left, so high-chance entries tend to survive.
        while (ObjList.Count != 1)
        {
          int countBefore = ObjList.Count;
          IceCreamBGObj[] MyObjList = ObjList.ToArray();

          // remove objs based on spawn chance
          foreach (IceCreamBGObj item in MyObjList)
          {
            if (!MathUtils.RandomChance(item.SpawnChance))
            {
              ObjList.Remove(item);

              if (ObjList.Count == 1)
              {
                break;
              }
            }
          }

          // if every candidate survived this pass, drop one at random so the loop always ends
          if (ObjList.Count == countBefore)
          {
            ObjList.RemoveAt(Random.Range(0, ObjList.Count));
          }
        }

        if (ObjList.Count == 1)
        {
          // should be single item in list now, so spawn it
          IceCreamBGObj obj = ObjList[0];

          // worldPositionStays is false, so the random localPosition below is relative to this
          // background.
          _object = Instantiate(obj.Object);

          _object.transform.SetParent(transform, false);

          // spawn viewport
          Vector4 spawnRect = new Vector4(_spawnSize.x * -0.5f, _spawnSize.x * 0.5f, _spawnSize.y, 0);
          spawnRect.x *= obj.SpawnViewport.x;
          spawnRect.y *= obj.SpawnViewport.y;
          spawnRect.z *= obj.SpawnViewport.z;
          // Example with the 20x18 area and SpawnViewport (0.5, 0.5, 1, 0.5): x spans -5..5 and y
          // spans 18..9.
          spawnRect.w = _spawnSize.y - (_spawnSize.y * obj.SpawnViewport.w);

          _object.transform.localPosition = new Vector3(Random.Range(spawnRect.x, spawnRect.y), Random.Range(spawnRect.z, spawnRect.w), 0);
        }
      }
    }
  }
}
