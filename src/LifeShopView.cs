/*
 * Popup that sells the lives needed to refill. Show maps the needed amount to a gem price. An
 * amount of 0 means lives are full: the buy item is disabled and "Max" is shown. The Facebook
 * buttons then follow the login state: ask while logged in with lives missing, invite while logged
 * in with full lives, and connect when logged out.
 */
using UnityEngine;
using TMPro;
using strange.extensions.command.api;
using strange.extensions.dispatcher.api;
using strange.extensions.mediation.impl;
using DG.Tweening;
using Facebook.Unity;

public class LifeShopView : PopupView
{
    [Inject]
    public LifePurchaseCommand lifePurchaseCommand { get; set; }

    [Inject]
    public FacebookManager facebookManager { get; set; }

    [Inject]
    public DatabaseManager databaseManager { get; set; }

    public TextMeshProUGUI textAmount;

    public TextMeshProUGUI textPrice;

    public TextMeshProUGUI textDescription;

    public GameObject lifeItem;
    public GameObject button;

    public GameObject gButtonAsk;

    public GameObject gButtonConnect;

    public GameObject gButtonInvite;

    int amount;
    int price;

    public void Show(int amountNeeded)
    {
        amount = amountNeeded;

        // Price table: 1 → 10, 2 → 12, 3 → 15, 4 → 20, 5 → 25. Any other amount keeps the value
        // already in the price field, which starts at 0.
        if (amount == 1)        price = 10;
        else if (amount == 2)   price = 12;
        else if (amount == 3)   price = 15;
        else if (amount == 4)   price = 20;
        else if (amount == 5)   price = 25;

        // The amount text is written before the full-lives branch, which then overwrites it with
        // "Max".
        textAmount.text = amount.ToString();
        textPrice.text = price.ToString();

        if (amount == 0)
        {
            price = 0;

            button.SetActive(false);
            // The chained assignment disables the sound, the click effect and the button on the
            // item, so it cannot be bought.
            lifeItem.GetComponent<SFX>().enabled =
            lifeItem.GetComponent<ButtonClickEffect>().enabled = 
            lifeItem.GetComponent<UnityEngine.UI.Button>().enabled = false;

            textAmount.text = "Max";
            textAmount.fontSize = 60;

            textDescription.text = "Life is Full!";
        }

        // When not logged in, the Facebook buttons keep whatever state the scene gives them.
        if (facebookManager.IsLoggedIn())
        {
            OnLoginComplete();
        }
        
        base.Show();
    }

    public void OnItemSelected()
    {
        lifePurchaseCommand.Execute(amount, price);
    }

    public void OnAskForLife()
    {
        facebookManager.AskForLife();
    }
    
    public void OnLoginComplete ()
    {
        if (FB.IsLoggedIn)
        {
            facebookManager.GetSelfID(null, null);
            
            // Amount 0 means no lives are missing, so inviting replaces asking.
            if (amount == 0)
            {
                gButtonAsk.SetActive(false);
                gButtonConnect.SetActive(false);
                gButtonInvite.SetActive(true);
            }
            else
            {
                gButtonAsk.SetActive(true);
                gButtonConnect.SetActive(false);
                gButtonInvite.SetActive(false);
            }
        }
        else
        {
            gButtonAsk.SetActive(false);
            gButtonConnect.SetActive(true);
            gButtonInvite.SetActive(false);
        }
    }


    public void OnConnect()
    {
        // OnLoginComplete is handed over as the callback so the buttons are set again after the
        // prompt. Until then, the connect button is hidden so it can't be pressed twice.
        FBLogin.PromptForLogin(OnLoginComplete);

        gButtonConnect.SetActive(false);
    }

    public void OnInvite()
    {
        facebookManager.InviteFriends();
    }
}
