/*
 * Holds the content and button callbacks for a generic modal, and shows or hides that modal in
 * response to show and hide events. A show request that arrives while the modal is already up is
 * kept only when its data asks for it. In that case the data is cached and the inherited
 * showOnHideComplete flag is set, so the data is applied by the next Show call.
 */
using System;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class GenericModalData
{
    public string titleText;
    public string bodyText;

    public enum ButtonType
    {
        NoButton,
        OneButton,
        TwoButtons,
        ThreeButtons,
    }
    public ButtonType buttonType;

    public bool showClose;
    public bool showEvenIfShown;

    public string buttonOneText;
    public System.Action onButtonOneAction;

    public string buttonLeftText;
    public System.Action onButtonLeftAction;

    public string buttonRightText;
    public System.Action onButtonRightAction;

    public string buttonThreeText;
    public System.Action onButtonThreeAction;

    public System.Action onCloseAction;

    public bool allowKeyboardInput = false;

    public GenericModalData()
    {

    }

    /// <summary>
    /// Confirm-style preset: the right button is labelled OK and runs the given action, while the
    /// Cancel button on the left gets no action.
    /// </summary>
    public GenericModalData(string title, string body, System.Action onButtonRightAction)
    {
        titleText = title;
        bodyText = body;
        buttonType = ButtonType.TwoButtons;
        showClose = true;
        buttonLeftText = "Cancel";
        buttonRightText = "OK";
        this.onButtonRightAction = onButtonRightAction;
        allowKeyboardInput = true;
    }

    /// <summary>
    /// Notice-style preset with a single OK button and no callback attached.
    /// </summary>
    public GenericModalData(string title, string body)
    {
        titleText = title;
        bodyText = body;
        buttonType = ButtonType.OneButton;
        showClose = true;
        buttonOneText = "OK";
        allowKeyboardInput = true;
    }
}

public class GenericModalSpawner : BaseMenuSpawner
{
    private GenericModalData cachedData = null;

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowGenericModal)
        {
            if (!IsShown)
            {
                Show();
                return;
            }

            UIEvent_ShowGenericModal showModalEvent = baseEvent as UIEvent_ShowGenericModal;
            if (showModalEvent.modalData.showEvenIfShown)
            {
                showOnHideComplete = true;
                cachedData = showModalEvent.modalData;
            }
        }
        else if (baseEvent is UIEvent_HideGenericModal)
        {
            Hide();
        }
    }

    public override void Show(bool animated = true)
    {
        base.Show(animated);
        // This runs after base.Show so that the clone it configures exists. Clearing the cache
        // afterwards means each cached data set is applied to only one showing.
        if (cachedData != null)
        {
            clone.GetComponent<Menu_GenericModal>().Configure(cachedData);
            cachedData = null;
        }

    }
}
