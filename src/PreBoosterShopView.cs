/*
 * Popup for pre-level boosters. Show picks the description, the sprite (resized to its native
 * size), the amount and the gem price for the given type, then slides in through the base Show.
 * Any other type leaves the previous content in place.
 */
using UnityEngine.UI;
using strange.extensions.mediation.impl;
using UnityEngine;
using TMPro;

public class PreBoosterShopView : PopupView
{
	public Image imgIcon;
	public TextMeshProUGUI txtDescription;

	public Sprite sprExtraMoves;
	public Sprite sprStripeBombs;
	public Sprite sprSuperColors;
    
	public BoosterItemView boosterItemView;

	public void Show(BoosterType boosterType)
	{
		if (boosterType == BoosterType.PRE_LEVEL_EXTRA_MOVES)
		{
			txtDescription.text = "Start the match\nwith five extra moves!";
			imgIcon.sprite = sprExtraMoves;
			// The three sprites can differ in size, so the image is resized to the chosen sprite's
			// own pixel size.
			imgIcon.SetNativeSize();

			boosterItemView.SetAmount(3);
			// Gem prices: extra moves 70 and stripe bombs 60 for 3 units each; super colors 65 for
			// 1.
			boosterItemView.SetGemAmount(70);
		}
		else if (boosterType == BoosterType.PRE_LEVEL_STRIPE_BOMBS)
		{
			txtDescription.text = "Start the match\nwith three rockets boosters!";
			imgIcon.sprite = sprStripeBombs;
			imgIcon.SetNativeSize();

			boosterItemView.SetAmount(3);
			boosterItemView.SetGemAmount(60);
		}
		else if (boosterType == BoosterType.PRE_LEVEL_SUPER_COLORS)
		{
			txtDescription.text = "Start the match\nwith two super colors!";
			imgIcon.sprite = sprSuperColors;
			imgIcon.SetNativeSize();

			boosterItemView.SetAmount(1);
			boosterItemView.SetGemAmount(65);
		}
		
		base.Show();
	}
}
