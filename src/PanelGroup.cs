/*
 * Shows only the panel at panelIndex and hides the rest; Awake applies the starting index and
 * SetPageIndex switches it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class PanelGroup : MonoBehaviour
{
    public GameObject[] panels;
    public TabGroup tabGroup;
    public int panelIndex;

    private void Awake() {
        ShowCurrentPanel();
    }

    private void ShowCurrentPanel(){
        for(int i = 0; i < panels.Length; i++){
            // An index outside the array hides every panel.
            panels[i].SetActive(i == panelIndex);
        }
    }

    public void SetPageIndex(int index){
        if(index == panelIndex)
            return;

        panelIndex = index;
        ShowCurrentPanel();
    }
}
