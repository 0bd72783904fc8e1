/*
 * Popup describing one in-game booster. Show picks the description and icon for the given type,
 * sets the item to 3 units at a per-type gem price, and then slides in through the base Show. Any
 * other type leaves the previous text and item values in place.
 */
using System.Collections.Generic;
using strange.extensions.mediation.impl;
using UnityEngine;
using TMPro;

public class NewBoosterShopView : PopupView
{
	public static BoosterType boosterType;

	[SerializeField]
	TextMeshProUGUI txtDescription;

	[SerializeField]
	GameObject gIconHammer;

	[SerializeField]
	GameObject gIconBrush;

	[SerializeField]
	GameObject gIconSuperColor;

	[SerializeField]
	BoosterItemView boosterItemView;
    
	List<GameObject> listIcons;

	protected override void Awake()
	{
		base.Awake();

		// The icons are gathered after base.Awake so that ShowIcon can toggle them as a group.
		listIcons = new List<GameObject>();
	    listIcons.Add(gIconHammer);
		listIcons.Add(gIconBrush);
		listIcons.Add(gIconSuperColor);
	}

	protected override void Start()
	{
		base.Start();
	}
	
	public void Show(BoosterType boosterType)
	{
		// Gem prices per booster: hammer 50, brush 95, super color 175, each for 3 units.
		if (boosterType == BoosterType.HUMMER)
		{
			txtDescription.text = "Hammer pounces to\nremove a single piece!";
			ShowIcon(gIconHammer);

			boosterItemView.SetAmount(3);
			boosterItemView.SetGemAmount(50);
		}
		else if (boosterType == BoosterType.BRUSH)
		{
			txtDescription.text = "Horizontal stripe to\nremove a whole line!";
			ShowIcon(gIconBrush);

			boosterItemView.SetAmount(3);
			boosterItemView.SetGemAmount(95);
		}
		else if (boosterType == BoosterType.SUPER_COLOR)
		{
			txtDescription.text = "Super color to\nremove a kind of color!";
			ShowIcon(gIconSuperColor);

			boosterItemView.SetAmount(3);
			boosterItemView.SetGemAmount(175);
		}
		
		base.Show();
	}

	void ShowIcon(GameObject gIcon)
	{
		// Icons are compared by reference. Only the matching icon is activated and the rest are
		// hidden, so an icon that is not in the list hides all three.
		for (int i = 0; i < listIcons.Count; i++)
		{
			if (listIcons[i] == gIcon)
			{
				listIcons[i].SetActive(true);
			}
			else
			{
				listIcons[i].SetActive(false);
			}
		}
	}
}
