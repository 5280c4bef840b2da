/*
 * Shows a session countdown in minutes and seconds. It starts at GameData's session length, counts
 * down each frame while running, and takes over any time pushed through ChainGameManager's
 * OnTimerUpdate event. Facilitators get play/pause and reset buttons. These do not change the
 * timer directly; they send a signal through FacilitatorSessionManager, and the signal arrives
 * back at TimerControl.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Timer : MonoBehaviour
{
	private TextMeshProUGUI timerText;
	[SerializeField]
	public Button playPauseButton;
	[SerializeField]
	public Button resetButton;
	[SerializeField]
	public double TimerSeconds;
	[SerializeField]
	public bool TimerRunning;

	private void Awake()
	{
		timerText = GetComponentInChildren<TextMeshProUGUI>();
		TimerSeconds = GameData.instance.SessionMinutes * 60d;

		if (GameData.instance.Facilitator)
		{
			playPauseButton.gameObject.SetActive(true);
			resetButton.gameObject.SetActive(true);
		}

		// ChainGameManager may not exist yet, so a coroutine polls for it before subscribing.
		StartCoroutine(tryConnectTimer());
	}

	private IEnumerator tryConnectTimer()
	{
		while (ChainGameManager.Instance == null)
        {
			yield return new WaitForSeconds(0.1f);
		}

		// Removing before adding avoids a double subscription when OnEnable has already
		// subscribed.
		ChainGameManager.Instance.OnTimerUpdate -= UpdateTimer;
		ChainGameManager.Instance.OnTimerUpdate += UpdateTimer;
	}

	private void OnEnable()
	{
		try
		{
			// When ChainGameManager is not there yet, the subscription is skipped and the
			// coroutine started in Awake makes it later.
			ChainGameManager.Instance.OnTimerUpdate += UpdateTimer;
		}
		catch (NullReferenceException) { }
	}

	private void OnDisable()
	{
		try
		{
			ChainGameManager.Instance.OnTimerUpdate -= UpdateTimer;
		}
		catch (NullReferenceException) { }
	}

	private void UpdateTimer(double time)
	{
		// An incoming time replaces the local count, so the pushed value takes over from local
		// drift.
		TimerSeconds = time;
	}

	void Update()
	{
		if (TimerRunning)
		{
			TimerSeconds -= Time.deltaTime;
		}

		// Minutes come from TotalMinutes truncated to an int, so long sessions do not wrap; 5400
		// seconds shows as 90:00 and 125.4 seconds as 2:05.
		TimeSpan span = TimeSpan.FromSeconds(TimerSeconds);
		//MM:SS
		timerText.text = string.Format("{0}:{1}",
			(int)span.TotalMinutes,
			span.Seconds.ToString("00"));
	}

	public void TimerControl(TimerControlSignal signal)
	{
		switch (signal)
		{
			case TimerControlSignal.RESET:
				TimerReset();
				break;
			case TimerControlSignal.PLAY_PAUSE:
				TimerPlayPause();
				break;
			case TimerControlSignal.ADD_ONE:
				TimerAddOne();
				break;
			case TimerControlSignal.ADD_FIVE:
				TimerAddFive();
				break;
		}
	}

	private void TimerReset()
	{
		TimerSeconds = GameData.instance.SessionMinutes * 60d;
	}

	private void TimerPlayPause()
	{
		TimerRunning = !TimerRunning;
	}

	private void TimerAddOne()
	{
		TimerSeconds += 60d;
	}

	private void TimerAddFive()
	{
		TimerSeconds += 300d;
	}

	public void PlayPause()
	{
		// Non-facilitators cannot control the timer; their calls return without doing anything.
		if (!GameData.instance.Facilitator)
		{
			return;
		}
		FindObjectOfType<FacilitatorSessionManager>().RpcTimerControl(TimerControlSignal.PLAY_PAUSE);
	}

	public void Reset()
	{
		if (!GameData.instance.Facilitator)
		{
			return;
		}
		FindObjectOfType<FacilitatorSessionManager>().RpcTimerControl(TimerControlSignal.RESET);
	}
}
