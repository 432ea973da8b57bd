/*
 * Makes sibling buttons under one parent act as a single-choice character picker: hovering shows
 * hover lights, and pressing lights the pressed button and turns off every sibling's lights. Each
 * button collects its siblings itself in Awake. The child at index startingClass starts lit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CharSelectButton : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler {

	public GameObject hoverLights;
	
	public GameObject selectLights;

	public List <CharSelectButton> otherButtons;

	/// <summary>
	/// Shared by every button, so 0 means the first child under the parent starts selected.
	/// </summary>
	static int startingClass = 0;

    bool selected;

    void Awake()
    {
        otherButtons = new List<CharSelectButton>();

        for (int i = 0; i < transform.parent.childCount; i++)
        {
            if(transform.parent.GetChild(i) == transform)
            {
                continue;
            }
            otherButtons.Add(transform.parent.GetChild(i).GetComponent<CharSelectButton>());
        }

        if(transform.parent.GetChild(startingClass) == transform)
        {
            LightCharacter();
        }
    }

    public void OnPointerEnter (PointerEventData eventData)
	{
        // The selected button never shows hover lights, so only its select lights stay on.
        if (!selectLights.activeSelf)
        {
            hoverLights.SetActive(true);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        LightCharacter();
    }

    public void OnPointerExit (PointerEventData eventData)
	{
		hoverLights.SetActive(false);
	}

    void LightCharacter()
    {
        hoverLights.SetActive(false);
        selectLights.SetActive(true);

        // Clearing the siblings' lights is what keeps at most one button selected.
        for (int i = 0; i < otherButtons.Count; i++)
        {
            otherButtons[i].hoverLights.SetActive(false);
            otherButtons[i].selectLights.SetActive(false);
        }
    }
}
