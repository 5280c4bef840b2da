using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public float current { get; set; }
    public Image fillBar;

    // Start is called before the first frame update
    void Start(){

    }

    private void Update(){
        // Copied to the fill every frame; Image clamps fillAmount to the range 0 to 1.
        fillBar.fillAmount = current;
    }
}
