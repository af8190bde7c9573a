// Stand-in for the engine's rendering side: perspective cameras, the displays and screen of the
// simulated machine (Stubs.Hardware.Current), renderers with bounds and materials, lights,
// colliders, immediate-mode GUI labels (kept in EngineLoop.GuiLabels) and canvases.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A perspective camera looking along its +Z on the display it targets.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int targetDisplay { get; set; }

        public static Camera main => EngineLoop.objects.ToArray()
            .Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabled);

        Display display => Display.displays[Mathf.Clamp(targetDisplay, 0, Display.displays.Length - 1)];
        public int pixelWidth => display.renderingWidth;
        public int pixelHeight => display.renderingHeight;
        public float aspect => pixelWidth / (float)pixelHeight;
        float tanHalf => Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(0.5f + p.x / (p.z * tanHalf * aspect) / 2, 0.5f + p.y / (p.z * tanHalf) / 2, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = new Vector3((v.x - 0.5f) * 2 * v.z * tanHalf * aspect, (v.y - 0.5f) * 2 * v.z * tanHalf, v.z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    }

    public class Display
    {
        internal static (Stubs.Hardware, Display[]) cache;

        public int renderingWidth { get; private set; }
        public int renderingHeight { get; private set; }

        /// <summary>One per display of the simulated machine, rebuilt when the machine changes.</summary>
        public static Display[] displays
        {
            get
            {
                Stubs.Hardware hw = Stubs.Hardware.Current;
                if (cache.Item1 != hw)
                {
                    cache = (hw, hw.displays.Select(d => new Display { renderingWidth = d.width, renderingHeight = d.height }).ToArray());
                }
                return cache.Item2;
            }
        }

        /// <summary>
        /// Gives the coordinates back unchanged with z set to 0, as if the mouse were always on the
        /// first display, whereas in Unity z is the index of the display that the mouse is on.
        /// </summary>
        public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates) =>
            new Vector3(inputMouseCoordinates.x, inputMouseCoordinates.y, 0);
    }

    public struct DisplayInfo
    {
        public string name;
        public int width, height;
    }

    public static class Screen
    {
        public static int width => Display.displays[0].renderingWidth;
        public static int height => Display.displays[0].renderingHeight;
        public static float dpi => Stubs.Hardware.Current.dpi;

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.AddRange(Stubs.Hardware.Current.displays.Select(d => new DisplayInfo { name = d.name, width = d.width, height = d.height }));
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Renderer : Component
    {
        Material[] own = new Material[0];

        public bool enabled { get; set; } = true;
        public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);

        /// <summary>World-aligned box around the eight corners of localBounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    world.Encapsulate(transform.TransformPoint(new Vector3(
                        (i & 1) == 0 ? local.min.x : local.max.x,
                        (i & 2) == 0 ? local.min.y : local.max.y,
                        (i & 4) == 0 ? local.min.z : local.max.z)));
                }
                return world;
            }
        }

        /// <summary>A copy of the array holding this renderer's own materials.</summary>
        public Material[] materials
        {
            // Both accessors copy only the array, so its elements are the same Material objects
            // that were set, whereas Unity's getter gives the renderer its own instances of the
            // materials.
            get { return (Material[])own.Clone(); }
            set { own = (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                // With no materials, a new default Material is made and kept. Otherwise the first
                // one is returned as it is, not copied the way Unity's material getter copies the
                // shared material on first use.
                if (own.Length == 0) own = new[] { new Material() };
                return own[0];
            }
            set
            {
                if (own.Length == 0) own = new Material[1];
                own[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// Only the text is recorded, in EngineLoop.guiLabels. The position and style are ignored
        /// and nothing is drawn, unlike Unity.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => EngineLoop.guiLabels.Add(text);
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where the ray through a screen point meets the rect's plane, in the rect's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100f), direction = Vector3.forward;
            if (cam != null)
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
                direction = (origin - cam.transform.position).normalized;
            }
            Vector3 normal = rect.rotation * Vector3.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1E-06f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / along;
            localPoint = rect.InverseTransformPoint(origin + direction * distance);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
    }
}
