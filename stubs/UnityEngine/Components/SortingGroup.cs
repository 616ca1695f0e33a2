// Stand-in for the Unity engine (UnityEngine.Rendering): SortingGroup, which holds its sorting order and sorts nothing
using System;

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
