/*
 * Registers itself as the scene's current initialiser so GameManager can follow its progress. When
 * the local user is the facilitator, it spawns a facilitator session manager. It then steps a
 * progress value toward 1, one frame per count, before raising isDone.
 */
using System.Collections;
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine;

public class Initialisation : MonoBehaviour
{
    public int spawnAmount;
    public float progress;
    public bool isDone = false;

    public static Initialisation current;

    private void Awake()
    {
        // Set in Awake so GameManager's progress loop finds the new instance as soon as the scene
        // wakes.
        current = this;
    }

    private void Start()
    {
        if (GameData.instance.Facilitator)
        {
            NetworkManager.Instance.InstantiateFacilitatorSessionManager();
        }

        StartCoroutine(Spawn());
    }

    public virtual IEnumerator Spawn()
    {
        for (int count = 0; count < spawnAmount; count++)
        {
            yield return new WaitForEndOfFrame();
            // Progress is set after each wait and stays below 1 inside the loop; spawnAmount 4
            // gives 0, 0.25, 0.5, 0.75. A value of 0 skips the loop, leaving progress at 0.
            progress = (float)count / spawnAmount;
        }

        yield return new WaitForSeconds(0.5f);
        // An override must also set isDone in the end, because GameManager keeps the loading
        // screen up until it does.
        isDone = true;
    }
}
