// Plain stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems) that lets the mod run
// here: the pointer events, a Button that invokes onClick on a left click, and the graphics and
// layout components as plain holders of what is set on them. Nothing is drawn or laid out.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
    }

    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Text : MaskableGraphic
    {
        public string text;
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the pointer button is checked here, so a button that is inactive or not
            // interactable still fires; Unity's Button ignores the click unless it is active and
            // interactable.
            if (eventData.button == PointerEventData.InputButton.Left) onClick.Invoke();
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f;
        public bool ignoreLayout;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        public bool horizontal = true;
    }

    public class RectMask2D : UIBehaviour { }

    /// <summary>
    /// Rebuilding does nothing in this stub, unlike Unity, where it recomputes the sizes and
    /// positions of the layout under the root at once.
    /// </summary>
    public static class LayoutRebuilder
    {
        /// <summary>No layout engine here: nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
