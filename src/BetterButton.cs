/*
 * A pointer-driven button that paints its image and optional label in idle, hover or selected
 * colours. A press latches isSelected, fires OnButtonFired and then ignores further presses until
 * something deselects it. Something can be Reset(true), for example from BetterToggleGroup, or a
 * pointer release when ReSelectable is set. Hover handlers do nothing while selected, so they
 * never overwrite the selected colours. A button marked selected in the Inspector fires its event
 * once in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;
using BeardedManStudios.Forge.Networking.Unity;

public class BetterButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler
{
	[SerializeField]
	private Image buttonImage;
	[Header("Image Colors")]
	[SerializeField]
	private Color idleColor = Color.white;
	[SerializeField]
	private Color hoverColor = Color.white;
	[SerializeField]
	private Color selectedColor = Color.white;
	[SerializeField]
	private Color disabledColor = Color.white;
	[Header("Text Colors")]
	[SerializeField]
	private Color idleTextColor = Color.white;
	[SerializeField]
	private Color selectedTextColor = Color.white;

	[Header("Action")]
	public bool ReSelectable = false;
	[Header("Events")]
	public UnityEvent OnHoverEnter;
	public UnityEvent OnHoverExit;
	public UnityEvent OnButtonFired;

	public bool isSelected = false;

	TextMeshProUGUI label;

	private void Awake()
	{
		// The label is optional; Reset checks it for null before colouring it.
		label = GetComponentInChildren<TextMeshProUGUI>();
		Reset();
	}

	private void Start()
	{
		if (isSelected)
		{
			// This fires in Start rather than Awake, so listeners on other objects have had their
			// own Awake before a preselected button announces itself.
			OnButtonFired?.Invoke();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// An already selected button neither fires nor repaints, which keeps a group's chosen
		// option from firing twice.
		if (isSelected)
		{
			return;
		}

		isSelected = true;
		Reset();
		OnButtonFired?.Invoke();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (ReSelectable)
		{
			// Only the flag is cleared here; the selected colours stay until the next hover enter
			// or exit, or a Reset call, repaints the button.
			isSelected = false;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!isSelected)
		{
			// Reset first returns the label to its idle text colour; the image colour is then
			// overridden with the hover colour.
			Reset();
			buttonImage.color = hoverColor;
			OnHoverEnter?.Invoke();
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (!isSelected)
		{
			Reset();
			buttonImage.color = idleColor;
			OnHoverExit?.Invoke();
		}
	}

	/// <summary>
	/// Pass true to drop the selection before repainting; with the default false it only repaints
	/// from the current isSelected state.
	/// </summary>
	public void Reset(bool deselect = false)
	{
		if (deselect)
		{
			isSelected = false;
		}

		if (!isSelected)
		{
			if (label != null)
			{
				label.color = idleTextColor;
			}
			buttonImage.color = idleColor;
		}
		else
		{
			if (label != null)
			{
				label.color = selectedTextColor;
			}
			buttonImage.color = selectedColor;
		}
	}
}
