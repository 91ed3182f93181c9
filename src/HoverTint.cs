using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TabStyle
{
    /// <summary>Tints an image while the pointer is over it, and tells the caller when it comes and goes.</summary>
    internal class HoverTint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Image target;
        private Color normal, hover;
        private Action onEnter, onExit;

        /// <summary>
        /// Until Init runs, the target and both callbacks are null, so pointer events neither tint
        /// nor call back.
        /// </summary>
        internal void Init(Image target, Color normal, Color hover, Action onEnter, Action onExit)
        {
            this.target = target;
            // Unity sends the pointer only to an image that catches it (a card chip has no button).
            target.raycastTarget = true;
            this.normal = normal;
            this.hover = hover;
            this.onEnter = onEnter;
            this.onExit = onExit;
        }

        public void OnPointerEnter(PointerEventData e)
        {
            // Unity's null check also catches an image destroyed before this component; the tint
            // is then skipped but the callback still runs.
            if (target != null) target.color = hover;
            onEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData e)
        {
            if (target != null) target.color = normal;
            onExit?.Invoke();
        }
    }
}
