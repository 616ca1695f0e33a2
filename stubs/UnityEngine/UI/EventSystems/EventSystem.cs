// Stand-in for the Unity engine (UnityEngine.EventSystems): EventSystem — runs its input module each frame and hit-tests the UI
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        private BaseInputModule m_CurrentInputModule;

        /// <summary>The first enabled event system, or null when there is none.</summary>
        public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[0] : null; } }

        [SerializeField] private int m_DragThreshold = 10;

        /// <summary>How far, in pixels, a pointer must move after a press before a drag begins.</summary>
        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        /// <summary>The input module on this object, while it is enabled.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                if (m_CurrentInputModule == null || !m_CurrentInputModule.isActiveAndEnabled)
                {
                    BaseInputModule module = GetComponent<BaseInputModule>();
                    m_CurrentInputModule = module != null && module.isActiveAndEnabled ? module : null;
                }
                return m_CurrentInputModule;
            }
        }

        protected virtual void OnEnable()
        {
            if (!s_Systems.Contains(this))
                s_Systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Systems.Remove(this);
        }

        protected virtual void Update()
        {
            if (current != this)
                return;
            BaseInputModule module = currentInputModule;
            if (module != null)
                module.Process();
        }

        /// <summary>Whether the mouse pointer is over a UI object.</summary>
        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(PointerInputModule.kMouseLeftId);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            BaseInputModule module = currentInputModule;
            return module != null && module.IsPointerOverGameObject(pointerId);
        }

        /// <summary>
        /// Every enabled graphic that takes raycasts, lies under the pointer's screen position and is
        /// not behind a CanvasGroup that blocks raycasts, topmost first: higher canvas sorting order
        /// first, then the one drawn later (further down the hierarchy).
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<Graphic> hits = new List<Graphic>();
            foreach (Graphic graphic in Graphic.EnabledGraphics.ToArray())
            {
                if (IsHit(graphic, eventData.position))
                    hits.Add(graphic);
            }
            hits.Sort(CompareTopmostFirst);
            foreach (Graphic graphic in hits)
                raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
        }

        private static bool IsHit(Graphic graphic, Vector2 screenPosition)
        {
            if (graphic == null || !graphic.raycastTarget || !graphic.isActiveAndEnabled)
                return false;
            RectTransform rect = graphic.rectTransform;
            Canvas canvas = graphic.canvas;
            if (rect == null || canvas == null || !canvas.isActiveAndEnabled)
                return false;
            for (Transform t = rect; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts)
                    return false;
            }
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, screenPosition, camera);
        }

        private static int CompareTopmostFirst(Graphic a, Graphic b)
        {
            int order = b.canvas.sortingOrder.CompareTo(a.canvas.sortingOrder);
            if (order != 0)
                return order;
            return CompareDrawOrder(DrawPath(b.transform), DrawPath(a.transform));
        }

        // The position of a transform in drawing order: its root's creation order, then the sibling
        // index at each level. A parent is drawn before its children, and earlier siblings first.
        private static List<int> DrawPath(Transform transform)
        {
            List<int> path = new List<int>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                Transform parent = t.parent;
                if (parent == null)
                {
                    path.Insert(0, t.GetInstanceID());
                    break;
                }
                int index = 0;
                while (index < parent.childCount && parent.GetChild(index) != t)
                    index++;
                path.Insert(0, index);
            }
            return path;
        }

        private static int CompareDrawOrder(List<int> a, List<int> b)
        {
            int count = Math.Min(a.Count, b.Count);
            for (int i = 0; i < count; i++)
            {
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            }
            return a.Count.CompareTo(b.Count);
        }
    }
}
