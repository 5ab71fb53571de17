/*
 * Fills an info panel with a location's or spot's name, description, progress and requirement
 * labels, and with enter or unlock buttons. Both SetInfo overloads go to SetData. Locations are
 * always shown as enterable, with their spot counts, and spots pass zero counts so no progress
 * text appears. SetAlpha fades the labels and the child sprite found in Start.
 */
using UnityEngine;
using System;


public class MapPaper : MonoBehaviour {
	
	public UILabel locationName;
	public UILabel description;
	public BackgroundLabel requirement_XP;
	public BackgroundLabel requirement_Quest;
	public UILabel progress;
	
	public ColorButton unlock;
	public ColorButton enter;

	private UISprite paper;

	private Color colorUnlocked = Color.white;
	/// <summary>
	/// This colour marks requirement text the player has not met.
	/// </summary>
	private Color colorLocked = new Color(230.0f / 255.0f, 51.0f / 255.0f, 42.0f / 255.0f);
		
	public delOnLocationUnlock locationListener
	{
		set;
		get;
	}

	public delOnSpotUnlock spotListener
	{
		set;
		get;
	}

	public delOnContinentUnlock continentListener
	{
		set;
		get;
	}
	
	// Use this for initialization
	void Start () {
		paper = GetComponentInChildren<UISprite>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetInfo(Location l, int minLevel)
	{
		SetData(l.name, l.description, true, l.spots_accessible, l.spots_total, l.unlockable, l.requirements, minLevel);
	}
	
	public void SetInfo(Spot s)
	{
		SetData(s.name, s.description, s.can_enter, 0, 0, s.unlockable, s.requirements, -1);
	}
	
	private void SetData(string name, string _description, bool canEnter, int spotsAccessible, int spotsTotal, bool unlockable,  Requirement[] requirements, int levelOverwrite = -1)
	{
		if(description != null)
			description.text = _description;

		if(locationName != null)
			locationName.text = name;

		// There are three states: enterable shows the enter button and white requirement text.
		// Unlockable shows the unlock button and locked-colour text with progress hidden. Any
		// other case hides both buttons.
		string aux = "";
		if (canEnter)
		{
			if(spotsTotal > 0)
			{	
				aux = Localization.Get("spotsUnlocked");
				// Example: 3 accessible of 7 total replaces "%" in the localized text with "3/7".
				aux = aux.Replace("%", spotsAccessible + "/" + spotsTotal);
				
				if(progress != null)
					progress.text = aux;
			}
			else
			{
				if(progress != null)
					progress.text = string.Empty;	
			}
			
			if(requirement_XP != null)
				requirement_XP.SetTextColor(colorUnlocked);
			
			if(requirement_Quest != null)
				requirement_Quest.SetTextColor(colorUnlocked);

			if(progress != null)
				progress.cachedGameObject.SetActive(true);
			
			if(unlock != null)
				unlock.gameObject.SetActive(false);
			
			if(enter != null)
			{
				enter.gameObject.SetActive(true);
				enter.SetEnabled(true);
			}
		}
		else if (unlockable)
		{
			if(unlock != null)
			{
				unlock.gameObject.SetActive(true);
				unlock.SetEnabled(true);
			}
			
			if(enter != null)
				enter.gameObject.SetActive(false);

			if(progress != null)
					progress.cachedGameObject.SetActive(false);

			if(requirement_XP != null)
				requirement_XP.SetTextColor(colorLocked);
			
			if(requirement_Quest != null)
				requirement_Quest.SetTextColor(colorLocked);
		}
		else
		{
			if(unlock != null)
				unlock.gameObject.SetActive(false);
			
			if(enter != null)
				enter.gameObject.SetActive(false);
		}

		// The quest label starts hidden and reappears only if the first requirement is a completed
		// quest.
		if(requirement_Quest != null)
			requirement_Quest.SetActive(false);

		if(requirements != null && requirements.Length > 0)
		{
			Requirement[] req = requirements;
			
			// Only the first requirement is shown. Its localization key is the requirement type's
			// name, with "_met" added when the item can be entered, and "%" becomes the needed
			// amount.
			aux = Localization.Get(req[0].type.ToString() + (canEnter ? "_met" : string.Empty));
			aux = aux.Replace("%", string.Empty + req[0].needs);

			if(unlockable && !canEnter)
			{
				aux += " " + Localization.Get("or");
			}
			
			if(req[0].type == Requirement.Type.PLAYERLEVEL)
			{
				if(requirement_XP != null)
				{	
					requirement_XP.SetText(aux);
					requirement_XP.SetActive(true);
				}
			}
			else if(req[0].type == Requirement.Type.PLAYERCOMPLETEDQUEST)
			{
				if(requirement_XP != null)
					requirement_XP.SetActive(false);

				if(requirement_Quest != null)
				{
					requirement_Quest.SetText(aux);
					requirement_Quest.SetActive(true);
				}
			}
		}
		else
		{
			aux = Localization.Get("PLAYERLEVEL_met");

			// With no requirements, a level of -1 or 0 is shown as 1. Any other value is shown as
			// given. Example: 5 against player level 3 turns the text the locked colour.
			if(levelOverwrite == 0)
				levelOverwrite = 1;

			aux = aux.Replace("%", levelOverwrite == -1 ? "1" : string.Empty + levelOverwrite);

			if(requirement_XP != null)
			{
				requirement_XP.SetText(aux);
				requirement_XP.SetActive(true);
			}

			if(levelOverwrite != -1 && FishingClubInterface.GetInstance().player != null &&
			   FishingClubInterface.GetInstance().player.experience != null && 
			   levelOverwrite > FishingClubInterface.GetInstance().player.experience.level)
			{
				if(requirement_XP != null)
					requirement_XP.SetTextColor(colorLocked);
			}
		}
	}

	public void SetAlpha(float _a)
	{
		if(locationName != null)
			locationName.alpha = _a;

		if(requirement_XP != null)
			requirement_XP.SetAlpha(_a);
		
		if(requirement_Quest != null)
			requirement_Quest.SetAlpha(_a);
		
		if(progress != null)
			progress.alpha = _a;

		if(paper != null)
			paper.alpha = _a;
	}
}
