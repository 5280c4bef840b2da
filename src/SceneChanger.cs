/*
 * When a collider tagged Player enters this trigger, it loads the named scene asynchronously.
 * Because no mode is passed, the default single mode replaces every loaded scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

class SceneChanger : MonoBehaviour
{
	public string targetLevelName;

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			SceneManager.LoadSceneAsync(targetLevelName);
		}
	}
}
