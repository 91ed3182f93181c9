using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TabStyle
{
    // A card chip in the Tab screen; hovering it shows a copy of the card.
    internal class CardChip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        internal CardInfo Card;

        public void OnPointerEnter(PointerEventData e) => CardPreview.Show(this);
        public void OnPointerExit(PointerEventData e) => CardPreview.Hide(this);

        // Close the scoreboard or rebuild the list while hovering and Unity never
        // fires PointerExit - the copy would sit on screen afterwards.
        private void OnDisable() => CardPreview.Hide(this);
        private void OnDestroy() => CardPreview.Hide(this);
    }

    internal static class CardPreview
    {
        private static GameObject current;
        private static CardChip owner;

        internal static void Show(CardChip chip)
        {
            Hide(); // never stack two copies

            // The old preview is already gone here, so a chip without a card shows nothing at all.
            if (chip == null || chip.Card == null) return;
            var canvas = TabStyleUI.Instance != null ? TabStyleUI.Instance.CanvasObject : null;
            if (canvas == null) return;

            try
            {
                var template = TabInfoBridge.CardHolderTemplate;
                GameObject holder;
                if (template != null)
                {
                    holder = UnityEngine.Object.Instantiate(template, canvas.transform);
                }
                else
                {
                    holder = new GameObject("TabStyle Card Holder", typeof(RectTransform));
                    holder.transform.SetParent(canvas.transform, false);
                }
                holder.name = "TabStyle Card Preview";
                holder.transform.SetAsLastSibling();
                holder.transform.position = chip.transform.position;

                // Floating preview, not part of any layout: never eats the chip's clicks.
                var cg = holder.GetComponent<CanvasGroup>() ?? holder.AddComponent<CanvasGroup>();
                cg.blocksRaycasts = false;
                cg.interactable = false;
                foreach (var g in holder.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = false;

                var cardObj = UnityEngine.Object.Instantiate(chip.Card.gameObject, holder.transform);
                cardObj.transform.localPosition = Vector3.zero;

                var cv = cardObj.GetComponentInChildren<CardVisuals>();
                if (cv != null) cv.firstValueToSet = true;

                // The card's own colliders would re-fire its Enter/Exit on this copy.
                foreach (var c in holder.GetComponentsInChildren<Collider2D>(true)) c.enabled = false;

                // Above the tooltip panel.
                var sorting = cardObj.GetComponentInChildren<Canvas>();
                if (sorting != null) sorting.sortingLayerName = "MostFront";

                // Nested raycasters would still catch clicks.
                foreach (var rc in holder.GetComponentsInChildren<GraphicRaycaster>(true)) rc.enabled = false;
                // This runs again because the pass before it ran before the card copy existed, so
                // the card's own graphics still had raycast targets on.
                foreach (var g in holder.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = false;

                var ss = cardObj.GetComponentInChildren<SetScaleToZero>();
                if (ss != null)
                {
                    ss.enabled = false; // keep it from shrinking the copy to nothing
                    ss.transform.localScale = Vector3.one * 1.15f;
                }

                current = holder;
                owner = chip;
                // The coroutine runs on the UI instance, since this static class cannot host one.
                TabStyleUI.Instance.StartCoroutine(ScaleNextFrame(holder, cardObj));
            }
            catch (System.Exception ex)
            {
                TabStyle.Log.LogWarning($"Card preview failed: {ex.Message}");
                Hide();
            }
        }

        const float CardBaseScale = 25f;

        private static IEnumerator ScaleNextFrame(GameObject holder, GameObject cardObj)
        {
            // The base scale is applied one frame after the copy is created, not immediately.
            yield return null;
            // A stale coroutine must not touch a newer preview. If this one was hidden or replaced
            // during the frame, the holder is destroyed or no longer current, and the scale is
            // skipped.
            if (holder != null && cardObj != null && current == holder)
                cardObj.transform.localScale = Vector3.one * CardBaseScale;
        }

        internal static void Hide(CardChip onlyIfOwner = null)
        {
            // With a chip given, only that chip's preview is removed, so a late Exit from the
            // previously hovered chip cannot close the preview a newer chip just opened. With no
            // argument it always clears.
            if (onlyIfOwner != null && owner != onlyIfOwner) return;
            if (current != null) UnityEngine.Object.Destroy(current);
            current = null;
            owner = null;
        }
    }
}
