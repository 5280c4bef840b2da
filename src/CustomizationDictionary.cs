/*
 * Holds the avatar choices for the run and exposes them through a static instance that is set on
 * Awake. A detail and an index pick a model part or a colour.
 */
using UnityEngine;

/// <summary>
/// The avatar choices: colours, and a part for each model choice.
/// </summary>
public class CustomizationDictionary : MonoBehaviour
{
    public static CustomizationDictionary instance;

    public Color[] skincolorChoices;
    public Color[] haircolorChoices;
    public GameObject[] headModels;
    public GameObject[] topModels;
    public GameObject[] legModels;
    public GameObject[] shoeModels;
    public GameObject[] accessoryModels;

    void Awake()
    {
        instance = this;
    }

    public GameObject GetModelChoice(Apperance_Detail detail, int index)
    {
        switch (detail)
        {
            case Apperance_Detail.HEAD_MODEL:
                return headModels[index];
            case Apperance_Detail.TOP_MODEL:
                return topModels[index];
            case Apperance_Detail.LEGS_MODEL:
                return legModels[index];
            case Apperance_Detail.SHOE_MODEL:
                return shoeModels[index];
            case Apperance_Detail.ACCESSORY:
                return accessoryModels[index];
        }
        // Reached for any detail outside the five model cases, such as the colour details.
        return null;
    }

    public Color GetColorChoice(Apperance_Detail detail, int index)
    {
        // Any detail other than HAIR_COLOR reads the skin colours, so this must only be called
        // with one of those two colour details.
        return detail == Apperance_Detail.HAIR_COLOR ? haircolorChoices[index] : skincolorChoices[index];
    }
}
