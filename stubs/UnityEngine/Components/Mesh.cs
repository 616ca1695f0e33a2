// Stand-in for the Unity engine (UnityEngine): Mesh, a plain asset object with no geometry of its own here
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
