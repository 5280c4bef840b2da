/*
 * Holds the facilitator's game settings while the setup screen is edited and writes them to
 * GameData in one step when the game is set up. Start seeds the session length from the chosen
 * variation. The input handlers each update one field, and SetupGame applies them all, makes sure
 * a FacilitatorSessionManager exists, then uses it to set up the game and move to the lobby.
 */
using BeardedManStudios.Forge.Networking.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetupPanel : MonoBehaviour
{
	private int playerCount = 6;
	private bool guestsInAudio = true;
	private bool avatarCustomization = true;
	private GameDifficulty difficulty = GameDifficulty.STANDARD;
	/// <summary>
	/// Never assigned before SetEnvironment is called, so an untouched choice falls back to the
	/// enum's default value.
	/// </summary>
	GameEnvironment environment;
	GameVariation variation;
	int sessionMinutes;

	public GameObject sessionMinutesText;

	public void Start()
	{
		TextMeshProUGUI timer = sessionMinutesText.GetComponent<TextMeshProUGUI>();
		if (GameData.instance.Variation == GameVariation.BUILD_OBJECTIVE)
		{
			timer.text = "30";
		}
		else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
		{
			timer.text = "15";
		}
		// Reads the default back from the text field, so sessionMinutes matches what the field
		// shows, for example 30 for BUILD_OBJECTIVE.
		sessionMinutes = System.Convert.ToInt32(timer.text);
	}

	public void SetupGame()
	{
		// Settings reach GameData before the session manager calls below run.
		ApplySettings();
		if (FindObjectOfType<FacilitatorSessionManager>() == null)
		{
			// Created only when none exists, so returning to setup does not spawn a second
			// manager.
			NetworkManager.Instance.InstantiateFacilitatorSessionManager();
		}
		FindObjectOfType<FacilitatorSessionManager>().RpcSetupGame();
		FindObjectOfType<FacilitatorSessionManager>().RpcChangeToScene(SceneIndexes.LOBBY);		
	}
	public void Back()
	{
		FindObjectOfType<FacilitatorSessionManager>().RpcChangeToScene(SceneIndexes.TITLE_SCREEN);
	}

	public void SetPlayerCount(Slider slider)
	{
		playerCount = (int)slider.value;
		Debug.Log(playerCount);
	}
	public void SetEnvironment(int choice)
	{
		environment = (GameEnvironment)choice;
		// Only raises the event, which lets listeners such as BackgroundChanger preview the
		// choice; GameData receives the environment later, through SetData.
		GameData.instance.OnEnvironmentChanged?.Invoke(environment);
	}
	public void SetGuestAudio(bool state)
	{
		guestsInAudio = state;
	}
	public void SetCustomizationToggle(bool state)
	{
		avatarCustomization = state;
	}
	public void SetDifficultyToggle(bool state)
	{
		// A ticked toggle means HARD and an unticked one means STANDARD.
		difficulty = state ? GameDifficulty.HARD : GameDifficulty.STANDARD;
	}
	public void SetSessionMinutes(string minutesText)
	{
		int minutes;
		if(GameData.instance.Variation == GameVariation.BUILD_OBJECTIVE)
		{
			// Non-numeric text leaves sessionMinutes unchanged; numbers are clamped, so 200
			// becomes 120 and 10 becomes 30.
			if (int.TryParse(minutesText, out minutes))
			{
				//Make sure number is between 30 and 120
				minutes = System.Math.Max(Mathf.Min(120, minutes), 30);
				sessionMinutes = minutes;
			}
		}
		else if (GameData.instance.Variation == GameVariation.CUSTOMER_ORDER)
		{
			if (int.TryParse(minutesText, out minutes))
			{
				//Make sure number is between 15 and 60
				minutes = System.Math.Max(Mathf.Min(60, minutes), 15);
				sessionMinutes = minutes;
			}
		}
	}

	public void SetVariation()
	{
		// Copies the variation already in GameData, so SetData writes back the same variation it
		// read.
		variation = GameData.instance.Variation;
	}

	private void ApplySettings()
	{
		SetVariation();
		GameData.instance.SetData(playerCount, guestsInAudio, avatarCustomization, difficulty, environment, sessionMinutes, variation);
	}

}
