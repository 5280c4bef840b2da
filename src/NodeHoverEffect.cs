/*
 * Shows a highlight sprite while the pointer is over this object and hides it again on exit and at
 * start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NodeHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public SpriteRenderer effectRenderer;

    private void Start()
    {
        effectRenderer.enabled = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        effectRenderer.enabled = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        effectRenderer.enabled = false;
    }
}
