/*
 * Forwards pointer click, enter and exit on this tab's Image to the assigned TabGroup, which sets
 * sprites and shows results.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Ensures the Image that Start stores in background exists.
/// </summary>
[RequireComponent(typeof(Image))]
public class TabButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public TabGroup tabGroup;
    public ResultsPanel resultsPanel;
    public Image background;
    // Start is called before the first frame update
    void Start()
    {
        // Replaces any inspector value, so TabGroup sprite changes target this object's own Image;
        // tabGroup must be assigned before Start.
        background = GetComponent<Image>();
        tabGroup.Subscribe(this);
    }


    public void OnPointerClick(PointerEventData eventData){
        tabGroup.OnTabSelected(this);
    }

    public void OnPointerEnter(PointerEventData eventData){
        tabGroup.OnTabEnter(this);
    }

     public void OnPointerExit(PointerEventData eventData){
        tabGroup.OnTabExit(this);
    }
}
