/*
 * Gives a UI graphic button-like coloring and a click callback by handling Unity pointer events
 * directly. Init stores the target and five colors. Each enter, exit, down, up or disable event
 * updates the hover or pressed flags and repaints through Refresh. The Selected property lets
 * owning code mark one item, such as the current tab.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Codex
{
    /// <summary>Hover, press and selected colors for any plain graphic.</summary>
    internal sealed class Clickable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        private Graphic _target;
        /// <summary>
        /// The selected colors replace the normal and hover colors while Selected is true; the
        /// pressed color overrides both.
        /// </summary>
        private Color _normal, _hover, _pressed, _selected, _selectedHover;
        private bool _isHover, _isDown, _isSelected;
        public Action OnClick;

        public void Init(Graphic target, Color normal, Color hover, Color pressed, Color selected, Color selectedHover)
        {
            _target = target; _normal = normal; _hover = hover; _pressed = pressed; _selected = selected; _selectedHover = selectedHover;
            Refresh();
        }

        public bool Selected { get => _isSelected; set { _isSelected = value; Refresh(); } }

        private void Refresh()
        {
            // Events can arrive before Init has set a target, and then there is nothing to paint
            // yet.
            if (_target == null) return;
            // Pressed wins over everything, then selection, then hover. For example, a selected
            // item under the pointer shows _selectedHover, and shows _pressed while the left
            // button is held.
            _target.color = _isDown ? _pressed : _isSelected ? (_isHover ? _selectedHover : _selected) : (_isHover ? _hover : _normal);
        }

        public void OnPointerEnter(PointerEventData e) { _isHover = true; Refresh(); }
        /// <summary>
        /// Leaving also clears the pressed flag, so dragging off while holding the button does not
        /// leave the graphic stuck in the pressed color.
        /// </summary>
        public void OnPointerExit(PointerEventData e) { _isHover = false; _isDown = false; Refresh(); }
        /// <summary>
        /// Only the left button presses; other buttons leave the color alone, matching the
        /// left-only check in OnPointerClick.
        /// </summary>
        public void OnPointerDown(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) { _isDown = true; Refresh(); } }
        public void OnPointerUp(PointerEventData e) { _isDown = false; Refresh(); }
        public void OnPointerClick(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            // A throwing handler is logged rather than passed back into the event system.
            try { OnClick?.Invoke(); }
            catch (Exception ex) { Plugin.ModLog.LogError($"Codex click failed: {ex}"); }
        }

        /// <summary>
        /// Exit and up events may never arrive for a disabled object, so the transient flags are
        /// reset here. Selection is kept.
        /// </summary>
        private void OnDisable() { _isHover = _isDown = false; Refresh(); }
    }
}
