/*
 * Purchase button for a store item or a livery. Init looks up a store item by id and either
 * removes itself at once or wires Buy; InitBuyLivery prices a new livery from the count already
 * owned and wires BuyLivery. On success the price counts down to zero, then the item hides or the
 * button returns and the callback runs. On failure a no-money frame shows for 1.5 seconds and may
 * lead to a store popup. While either coroutine runs, every enabled GraphicRaycaster in the scene
 * is switched off so no other UI can be clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer;
using VRacer.UI.View;

public class BuyItem : JMonoBehaviour
{
    public int     storeItemId;

    public Button  buy;
    public GameObject  priceFrame;
    public GameObject   noMoneyFrame;
    public TextMeshProUGUI price;

    [SerializeField] private StoreItem _item = null;
    private Action OnBuy;

    private bool _interactionDisabled;
    private List<UnityEngine.UI.GraphicRaycaster> _tmp = null;

    /// <summary>
    /// Disabling the object stops its coroutines, so raycasters switched off mid-animation are
    /// restored here.
    /// </summary>
    private void OnDisable()
    {
        if (_interactionDisabled)
        {
            EnableInteraction(true);
        }
    }

    public void Init(int id, Action callback = null)
    {
        storeItemId = id;
        if (storeItemId != -1)
        {
            _item = AchievementManager.Instance.Store.GetItemById(storeItemId);
            if (_item == null)
            {
                Debug.Log("Item doesn't exist in store:" + storeItemId);
                Globals.Profile.Log();
            }
        }

        // Nothing to sell for id -1 or for an unknown, free or already bought item: the callback
        // runs immediately and the button is destroyed without storing OnBuy.
        if (storeItemId == -1 || _item == null || _item.cost == 0 || Globals.Profile.HasBeenPurchased(storeItemId))
        {
            gameObject.SetActive(false);
            callback?.Invoke();
            Destroy(gameObject);
        }
        else
        {
            price.text = _item.PriceDisplay;
            buy.onClick.AddListener(Buy);
            noMoneyFrame.gameObject.SetActive(false);      
            OnBuy = callback;
        }
    }

    public void InitBuyLivery(int existingCount, Func<int,int> costFunction, Action callback = null)
    {
        _item = new StoreItem();
        // Cost comes from the number of liveries already owned, passed to the supplied function.
        _item.cost = costFunction(existingCount);
        price.text = _item.PriceDisplay;

        //re-assignation needs to clear persistant listeners
        buy.onClick.RemoveAllListeners();
        buy.onClick.AddListener(BuyLivery);
        noMoneyFrame.gameObject.SetActive(false);
        OnBuy = callback;
    }

    public void Preview()
    {
        GetComponentInParent<VRacer.UI.View.UILiveryItem>().Preview();
    }

    private void BuyLivery()
    {
        if (Globals.Profile.PurchaseLivery(_item.cost))
        {
            StartCoroutine(BuyAnimation(false));
        }
        else
        {
            StartCoroutine(NoMoney());
        }
    }

    private void Buy()
    {
        if (Globals.Profile.Purchase(_item))
        {
            StartCoroutine(BuyAnimation(true));
        }
        else
        {
            StartCoroutine(NoMoney());
        }


    }

    private IEnumerator NoMoney()
    {
        EnableInteraction(false);

        JServices.Get<ISoundManager>().Play(SoundEvent.UI_NoMoney, gameObject);
        noMoneyFrame.gameObject.SetActive(true);
        priceFrame.gameObject.SetActive(false);

        yield return new WaitForSeconds(1.5f);

        noMoneyFrame.gameObject.SetActive(false);
        priceFrame.gameObject.SetActive(true);

        EnableInteraction(true);

        // The popup's action opens the credits store, and it is offered only where in-app
        // purchases are supported.
        if (JServices.Get<IIAPChecker>().StoreSupport)
        {
            LobbyManager.Instance.DisplayPopup(new Meltetor.UI.Interface.PopupContext(
                "titleNoMoney",
                "noMoney",
                Meltetor.UI.Interface.PopupContext.Mode.TwoButtons,
                true,
                null,
                () =>
                {
                    UICoreController.Instance.OpenStore(IAPEntry.Type.Credits);
                }
                , null));
        }
    }

    private IEnumerator BuyAnimation(bool hide)
    {
        EnableInteraction(false);

        JServices.Get<ISoundManager>().Play(SoundEvent.UI_Buy, gameObject);
        buy.gameObject.SetActive(false);

        StoreItem tmp = new StoreItem();
        float p = 1;
        tmp.cost = _item.cost;
        // A free item starts at 0.1, so the countdown lasts a tenth of a second instead of one.
        if (tmp.cost == 0)
        {
            p = 0.1f;
        }
        while (p > 0)
        {
            // p falls by elapsed time, so the displayed price drops from cost to 0 over about a
            // second; a cost of 500 shows 250 after half a second.
            p -= Time.deltaTime;

            tmp.cost = Mathf.RoundToInt(_item.cost * p);
            price.text = tmp.PriceDisplay;

            yield return Globals.waitForEndOfFrame;
        }

        EnableInteraction(true);
        if (hide)
        {
            Destroy(gameObject);
        }
        else
        {
            buy.gameObject.SetActive(true);
        }
        // In the hide case Destroy takes effect only at the end of the frame, so this callback
        // still runs.
        OnBuy?.Invoke();
    }

    private void EnableInteraction(bool state)
    {
        JLog("EnableInteraction: " + state);
        _interactionDisabled = !state;

        if (!state)
        {
            // Remembers only raycasters that were enabled, so re-enabling leaves ones switched off
            // elsewhere untouched.
            var graphs = FindObjectsOfType<GraphicRaycaster>();
            _tmp = new List<GraphicRaycaster>();
            foreach (var graph in graphs)
            {
                if (graph.enabled)
                {
                    _tmp.Add(graph);
                }
            }
        }
        // Enabling needs a preceding disable call, since the remembered list is null otherwise.
        foreach (var graph in _tmp)
        {
            graph.enabled = state;
        }
        if (state)
        {
            _tmp = null;
        }
    }
}
