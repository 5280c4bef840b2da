/*
 * Keeps the scene at build index 0 loaded at all times and moves between screens by additively
 * loading a target scene behind a loading screen. TransitionToScene unloads every other scene,
 * starts the load and runs two coroutines. One averages async load progress into
 * totalSceneProgress. The other blends that with the new scene's Initialisation progress and hides
 * the loading screen once it reports isDone. Scene changes reported by the Forge NetworkManager
 * feed into the same transition.
 */
using System.Collections;
using System.Collections.Generic;
using BeardedManStudios.Forge.Networking.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first GameManager to wake; any later copy destroys its own GameObject, and other
	/// scripts reach the manager through this field.
	/// </summary>
	public static GameManager instance;

	/// <summary>
	/// Every async load started by TransitionToScene; the scene-progress coroutine averages over
	/// all entries in it.
	/// </summary>
	List<AsyncOperation> scenesLoading = new List<AsyncOperation>();
	public GameObject loadingScreen;
	public ProgressBar bar;
	private float totalSceneProgress;
	private float totalSpawnProgress;

	public bool TestingManager;

	private void Awake()
	{
		//if an instance already exists, this will be destroyed
		if (instance == null)
		{
			//assigns a "singleton" to this object, so it will become the instance
			instance = this;
		}
		else if (instance != this)
		{
			//Destroys this instance
			Destroy(gameObject);
		}
	}

	private void Start()
	{
		// This subscription comes before the TestingManager return, so network scene changes still
		// work in testing; only the initial title-screen load is skipped.
		BeardedManStudios.Forge.Networking.Unity.NetworkManager.Instance.networkSceneChanging += NetworkSceneChanging;

		if (TestingManager)
		{
			return;
		}

		SceneManager.LoadSceneAsync((int)SceneIndexes.TITLE_SCREEN, LoadSceneMode.Additive);
	}

	private void NetworkSceneChanging(int index, LoadSceneMode mode)
	{
		// The transition touches Unity scenes and objects, so it is queued through
		// MainThreadManager to run on a FixedUpdate instead of inside the network callback.
		MainThreadManager.Run(() =>
		{
			TransitionToScene((SceneIndexes)index);
		}, MainThreadManager.UpdateType.FixedUpdate);
	}

	public void LoadGame()
	{
		TransitionToScene(SceneIndexes.SETUP);
	}

	public void TransitionToScene(SceneIndexes targetScene)
	{
		loadingScreen.gameObject.SetActive(true);

		// The new screen replaces the ones before it; scene 0 stays
		for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
		{
			if (SceneManager.GetSceneAt(i).buildIndex != 0)
				SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
		}
		AsyncOperation load = SceneManager.LoadSceneAsync((int)targetScene, LoadSceneMode.Additive);
		// A scene loaded additively does not become the active scene by itself, so the target is
		// made active once loading completes.
		load.completed += operation => SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)targetScene));
		scenesLoading.Add(load);
		// Progress follows the new screen's Initialisation, not the finished one before it
		Initialisation.current = null;
		StartCoroutine(GetLoadScreenProgress());
		StartCoroutine(GetTotalProgress());
	}

	public IEnumerator GetLoadScreenProgress()
	{
		for (int i = 0; i < scenesLoading.Count; i++)
		{
			while (!scenesLoading[i].isDone)
			{
				totalSceneProgress = 0f;

				for (int j = 0; j < scenesLoading.Count; j++)
				{
					totalSceneProgress += scenesLoading[j].progress;
				}

				totalSceneProgress = totalSceneProgress / scenesLoading.Count;

				yield return null;
			}
		}
	}

	public IEnumerator GetTotalProgress()
	{
		// When not done loading everything
		float percentage = 0;
		// Waits until a new Initialisation has woken and finished spawning; if the target scene
		// has none, the loading screen stays up.
		while (Initialisation.current == null || !Initialisation.current.isDone)
		{
			if (Initialisation.current == null)
			{
				totalSpawnProgress = 0f;
			}
			else
			{
				totalSpawnProgress = Initialisation.current.progress;
			}

			// Scene loading and spawning each count for half. For example, scene progress 0.8 with
			// spawn progress 0.4 gives 0.6 on the bar.
			percentage = (totalSceneProgress + totalSpawnProgress) / 2f;
			bar.current = percentage;

			yield return new WaitForEndOfFrame();
		}

		// Complete the progressbar
		bar.current = 1;
		// Holds the full bar for half a second before the loading screen is hidden.
		yield return new WaitForSeconds(0.5f);
		loadingScreen.gameObject.SetActive(false);

		yield return null;
	}
}
