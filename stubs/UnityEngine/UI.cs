// Stand-in of the engine's UI object model: canvases, rect transforms, graphics, text, buttons and
// input fields. Rect layout under the scaled screen is real (anchors, pivot, size, screen points).
// Nothing is drawn and nothing dispatches clicks: a host or a test presses a button by invoking
// its onClick, which is what a click does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void Invoke(T0 value) { foreach (var call in listeners.ToArray()) call(value); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour { }
    public class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace = 2 }
    public enum TextAnchor { MiddleLeft = 3, MiddleCenter, MiddleRight }
    public enum FontStyle { Normal, Bold }
    public enum HorizontalWrapMode { Wrap }
    public enum VerticalWrapMode { Truncate }

    /// <summary>
    /// A transform laid out in its parent's rect: the pivot sits at anchoredPosition from the
    /// anchor point (between anchorMin and anchorMax, by pivot), and the size is the anchors'
    /// span plus sizeDelta. localPosition follows as the engine lays it out, and moving the
    /// transform (position, localPosition, SetParent keeping world position) moves
    /// anchoredPosition with it. A root screen-space canvas covers the screen at its scale factor.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 min = new Vector2(.5f, .5f), max = new Vector2(.5f, .5f), pivotPoint = new Vector2(.5f, .5f), anchored, size = new Vector2(100, 100), placed;
        bool driving;
        public Vector2 anchorMin { get => min; set => Layout(ref min, value); }
        public Vector2 anchorMax { get => max; set => Layout(ref max, value); }
        public Vector2 pivot { get => pivotPoint; set => Layout(ref pivotPoint, value); }
        public Vector2 sizeDelta { get => size; set => Layout(ref size, value); }
        public Vector2 anchoredPosition { get { Sync(); return anchored; } set { Sync(); anchored = value; Place(); } }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(size, pivotPoint);
            set { var d = value - offsetMin; sizeDelta = size - d; anchoredPosition = anchored + Vector2.Scale(d, Vector2.one - pivotPoint); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(size, Vector2.one - pivotPoint);
            set { var d = value - offsetMax; sizeDelta = size + d; anchoredPosition = anchored + Vector2.Scale(d, pivotPoint); }
        }
        public Rect rect
        {
            get
            {
                var p = parentTransform is RectTransform r ? r.rect.size : Drive();
                var s = new Vector2(p.x * (max.x - min.x), p.y * (max.y - min.y)) + size;
                return new Rect(-pivotPoint.x * s.x, -pivotPoint.y * s.y, s.x, s.y);
            }
        }
        // The anchor point in the parent's local space (zero under a plain transform).
        Vector2 AnchorPoint()
        {
            if (!(parentTransform is RectTransform r)) return Vector2.zero;
            Rect p = r.rect;
            return p.min + Vector2.Scale(min + Vector2.Scale(max - min, pivotPoint), p.size);
        }
        /// <summary>Brings the layout up to date: takes a move made through the transform, else re-places under the parent.</summary>
        internal void Sync()
        {
            if (parentTransform is RectTransform r) r.Sync(); else Drive();
            Vector3 at = localPosition;
            if (at.x != placed.x || at.y != placed.y) { anchored = new Vector2(at.x, at.y) - AnchorPoint(); placed = new Vector2(at.x, at.y); }
            else Place();
        }
        void Place()
        {
            Vector2 want = AnchorPoint() + anchored; Vector3 at = localPosition;
            if (want.x != at.x || want.y != at.y) localPosition = new Vector3(want.x, want.y, at.z);
            placed = want;
        }
        // Changes a layout value, keeping anchoredPosition here and below.
        void Layout(ref Vector2 field, Vector2 value)
        {
            if (field.x == value.x && field.y == value.y) return;
            var below = Subtree();
            foreach (var r in below) r.Sync();
            field = value;
            foreach (var r in below) r.Place();
        }
        List<RectTransform> Subtree()
        {
            var all = new List<RectTransform> { this };
            for (int i = 0; i < all.Count; i++) foreach (var c in all[i].children) if (c is RectTransform r) all.Add(r);
            return all;
        }
        // A root screen-space canvas covers the screen, scaled by its factor; returns the parent size a root sees.
        Vector2 Drive()
        {
            var canvas = gameObject.GetComponent<Canvas>();
            if (driving || !canvas || canvas.renderMode == RenderMode.WorldSpace) return Vector2.zero;
            float k = canvas.scaleFactor;
            Vector2 screen = new Vector2(Screen.width, Screen.height), want = screen / k;
            if (size == want && min == Vector2.zero && max == Vector2.zero && localScale.x == k) return Vector2.zero;
            driving = true;
            var below = Subtree();
            foreach (var r in below) r.Sync();
            min = max = Vector2.zero; pivotPoint = new Vector2(.5f, .5f); size = want;
            localScale = new Vector3(k, k, k); position = screen * .5f;
            anchored = placed = localPosition;
            foreach (var r in below) if (r != this) r.Place();
            driving = false;
            return Vector2.zero;
        }
        internal void CopyRect(RectTransform from) { min = from.min; max = from.max; pivotPoint = from.pivotPoint; anchored = from.anchored; size = from.size; placed = from.placed; }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where a screen point falls on the rect's plane, in the rect's local space; the camera is null for an overlay canvas.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            rect.Sync();
            Ray ray = camera ? camera.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -1e4f), Vector3.forward);
            if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out float enter)) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera camera = null) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, camera, out Vector2 local) && rect.rect.Contains(local);
    }

    public sealed class Canvas : Behaviour
    {
        float factor = 1;
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>The UI scale: the CanvasScaler's when there is one.</summary>
        public float scaleFactor { get { var s = GetComponent<UI.CanvasScaler>(); return s && s.enabled ? s.Factor() : factor; } set => factor = value; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
        // ScaleWithScreenSize: the width and height ratios to the reference, blended in log space by the match.
        internal float Factor() => uiScaleMode != ScaleMode.ScaleWithScreenSize ? 1 :
            Mathf.Pow(2, Mathf.Lerp(Mathf.Log(Screen.width / referenceResolution.x, 2), Mathf.Log(Screen.height / referenceResolution.y, 2), matchWidthOrHeight));
    }
    public class GraphicRaycaster : UIBehaviour { }

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Filled = 3 }
        public enum FillMethod { Horizontal, Radial360 = 4 }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get; set; } = 1;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public bool IsInteractable() => interactable && isActiveAndEnabled;
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
    public class InputField : Selectable
    {
        public enum ContentType { Alphanumeric = 4 }
        string value = "";
        public string text
        {
            get => value;
            set { this.value = value ?? ""; if (characterLimit > 0 && this.value.Length > characterLimit) this.value = this.value.Substring(0, characterLimit); if (textComponent) textComponent.text = this.value; if (placeholder) placeholder.enabled = this.value == ""; onValueChanged.Invoke(this.value); }
        }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
    }
    public class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, .5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    }
}
