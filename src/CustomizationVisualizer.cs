/*
 * Builds a character from model parts held under anchors and recolors them. SetAppearance decodes
 * a digit string, clears the anchors, swaps in each model part through SetModification, and then
 * applies skin and hair colors through SetColor, which tints every child sprite tagged Skin or
 * Hair. The last chosen colors are kept in fields so that newly created parts are tinted to match.
 */
using UnityEngine;

public class CustomizationVisualizer : MonoBehaviour
{
    [SerializeField]
    private Transform headAnchor;
    [SerializeField]
    private Transform topAnchor;
    [SerializeField]
    private Transform legAnchor;
    [SerializeField]
    private Transform shoeAnchor;
    [SerializeField]
    private Transform accessoryAnchor;

    /// <summary>
    /// Start at the first entry of each color list until SetColor replaces them.
    /// </summary>
    Color skinColor;
    Color hairColor;

    void Awake()
    {
        skinColor = CustomizationDictionary.instance.skincolorChoices[0];
        hairColor = CustomizationDictionary.instance.haircolorChoices[0];
    }

    /// <summary>
    /// Replaces the part under the anchor for detail with a copy of obj, or only removes the old
    /// part when obj is null.
    /// </summary>
    public void SetModification(Apperance_Detail detail, GameObject obj)
    {
        Transform anchor = null;

        switch (detail)
        {
            case Apperance_Detail.HEAD_MODEL:
                anchor = headAnchor;
                break;
            case Apperance_Detail.TOP_MODEL:
                anchor = topAnchor;
                break;
            case Apperance_Detail.LEGS_MODEL:
                anchor = legAnchor;
                break;
            case Apperance_Detail.SHOE_MODEL:
                anchor = shoeAnchor;
                break;
            case Apperance_Detail.ACCESSORY:
                anchor = accessoryAnchor;
                break;
        }

        // Only the first child is removed; Unity destroys it at the end of the frame, so it still
        // counts as a child until then.
        if (anchor.childCount > 0)
        {
            Destroy(anchor.GetChild(0).gameObject);
        }

        if (obj == null)
        {
            return;
        }

        // New sprites take the stored skin and hair colors, and the whole hierarchy is recolored,
        // not just the new part.
        foreach (Transform child in Instantiate(obj, anchor.position, anchor.rotation, anchor).transform)
        {
            foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
            {
                if (sr.transform.tag == "Skin")
                {
                    sr.color = skinColor;
                }
                else if (sr.transform.tag == "Hair")
                {
                    sr.color = hairColor;
                }
            }
        }
    }

    public void SetColor(Apperance_Detail detail, Color color)
    {
        // Any detail other than skin or hair leaves tag empty and stores no color.
        string tag = "";
        switch (detail)
        {
            case Apperance_Detail.SKIN_COLOR:
                skinColor = color;
                tag = "Skin";
                break;
            case Apperance_Detail.HAIR_COLOR:
                hairColor = color;
                tag = "Hair";
                break;
        }

        foreach (Transform child in transform)
        {
            foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
            {
                if (sr.transform.CompareTag(tag))
                {
                    sr.color = color;
                }
            }
        }
    }

    /// <summary>
    /// Removes every child except the first from the head, top, leg and shoe anchors; the accessory
    /// anchor is left to SetModification.
    /// </summary>
    public void ClearModel()
    {
        for (int i = 1; i < headAnchor.childCount; i++)
        {
            Destroy(headAnchor.GetChild(i).gameObject);
        }
        for (int i = 1; i < topAnchor.childCount; i++)
        {
            Destroy(topAnchor.GetChild(i).gameObject);
        }
        for (int i = 1; i < legAnchor.childCount; i++)
        {
            Destroy(legAnchor.GetChild(i).gameObject);
        }
        for (int i = 1; i < shoeAnchor.childCount; i++)
        {
            Destroy(shoeAnchor.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// visualData holds one digit per setting: 0 skin color, 1 hair color, 2 head, 3 top, 4 legs, 5
    /// shoes, 6 accessory flag. For example, "0123451" selects skin 0, hair 1, head 2, top 3, legs
    /// 4, shoes 5 and shows the accessory.
    /// </summary>
    public void SetAppearance(string visualData)
    {
        ClearModel();
        CustomizationDictionary dic = CustomizationDictionary.instance;

        SetModification(Apperance_Detail.HEAD_MODEL, dic.GetModelChoice(Apperance_Detail.HEAD_MODEL, (int)char.GetNumericValue(visualData, 2)));
        SetModification(Apperance_Detail.TOP_MODEL, dic.GetModelChoice(Apperance_Detail.TOP_MODEL, (int)char.GetNumericValue(visualData, 3)));
        SetModification(Apperance_Detail.LEGS_MODEL, dic.GetModelChoice(Apperance_Detail.LEGS_MODEL, (int)char.GetNumericValue(visualData, 4)));
        SetModification(Apperance_Detail.SHOE_MODEL, dic.GetModelChoice(Apperance_Detail.SHOE_MODEL, (int)char.GetNumericValue(visualData, 5)));
        // The current environment picks the accessory model, not the string; any flag other than 1
        // removes it.
        if ((int)char.GetNumericValue(visualData, 6) == 1)
        {
            SetModification(Apperance_Detail.ACCESSORY, dic.GetModelChoice(Apperance_Detail.ACCESSORY, (int)GameData.instance.Environment));
        }
        else
        {
            SetModification(Apperance_Detail.ACCESSORY, null);
        }

        // Colors are set after the models so that the newly built parts receive them.
        SetColor(Apperance_Detail.SKIN_COLOR, dic.GetColorChoice(Apperance_Detail.SKIN_COLOR, (int)char.GetNumericValue(visualData, 0)));
        SetColor(Apperance_Detail.HAIR_COLOR, dic.GetColorChoice(Apperance_Detail.HAIR_COLOR, (int)char.GetNumericValue(visualData, 1)));
    }
}
