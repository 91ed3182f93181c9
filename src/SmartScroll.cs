using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TabStyle
{
    /// <summary>
    /// A scroll area for nesting (a sideways card strip inside a list, the Compare board): a wheel
    /// movement it can't use itself goes on to the scroll area around it, instead of being swallowed.
    /// </summary>
    internal class SmartScroll : ScrollRect
    {
        public override void OnScroll(PointerEventData data)
        {
            Vector2 d = data.scrollDelta;
            bool usable = Mathf.Abs(d.y) >= Mathf.Abs(d.x) ? vertical && HasRoom(true, d.y) : horizontal && HasRoom(false, d.x);
            if (usable) base.OnScroll(data);
            else if (transform.parent != null)
                ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, data, ExecuteEvents.scrollHandler);
        }

        // Whether the content can still move that way: it starts at the top left, and a wheel turn up
        // or left brings it back there.
        private bool HasRoom(bool upDown, float delta)
        {
            Vector2 room = content.rect.size - viewport.rect.size;
            Vector2 pos = content.anchoredPosition;
            if (upDown) return delta > 0f ? pos.y > 0f : pos.y < room.y;
            return delta > 0f ? pos.x < 0f : pos.x > -room.x;
        }
    }
}
