/*
 * Keeps a UI Image's sprite in step with the game environment stored in GameData. It applies the
 * current environment at start, then repaints whenever OnEnvironmentChanged fires, until this
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundChanger : MonoBehaviour
{
    [System.Serializable]
    public struct Background
    {
        public GameEnvironment env;
        public Sprite sprite;
    }

    [SerializeField] private Image image;
    public Background[] backgrounds;

    private void Start()
    {
        // Subscribing before the direct call below means later changes are caught, and the call
        // covers the environment already set.
        GameData.instance.OnEnvironmentChanged += ChangeEnvironment;
        ChangeEnvironment(GameData.instance.Environment);
    }

    private void OnDestroy()
    {
        GameData.instance.OnEnvironmentChanged -= ChangeEnvironment;
    }

    public void ChangeEnvironment(GameEnvironment env)
    {
        // Each matching entry is applied in turn, so with duplicate environments the last one
        // wins; with no match the sprite is left unchanged.
        foreach (Background background in backgrounds)
        {
            if (background.env == env)
            {
                image.sprite = background.sprite;
            }
        }
    }
}
