using System;
using TMPro;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// The generic message modal: a title, a body and up to three buttons, set from GenericModalData.
/// The data comes with the show event that spawned it, or through Configure when queued. Any
/// button or close hides the modal first, then runs its action.
/// </summary>
public class Menu_GenericModal : BaseMenu
{
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI bodyText;
    [SerializeField] private GameObject closeButton;

    [SerializeField] private GameObject oneButtonParent;
    [SerializeField] private TextMeshProUGUI buttonOneText;

    [SerializeField] private GameObject twoButtonsParent;
    [SerializeField] private TextMeshProUGUI buttonLeftText;
    [SerializeField] private TextMeshProUGUI buttonRightText;

    [SerializeField] private GameObject buttonThreeParent;
    [SerializeField] private TextMeshProUGUI buttonThreeText;

    private GenericModalData data;
    private bool closing;

    public void Configure(GenericModalData data)
    {
        this.data = data;
        SetText(titleText, data.titleText);
        SetText(bodyText, data.bodyText);
        SetText(buttonOneText, data.buttonOneText);
        SetText(buttonLeftText, data.buttonLeftText);
        SetText(buttonRightText, data.buttonRightText);
        SetText(buttonThreeText, data.buttonThreeText);

        SetActive(closeButton, data.showClose);
        SetActive(oneButtonParent, data.buttonType == GenericModalData.ButtonType.OneButton);
        SetActive(twoButtonsParent, data.buttonType == GenericModalData.ButtonType.TwoButtons || data.buttonType == GenericModalData.ButtonType.ThreeButtons);
        SetActive(buttonThreeParent, data.buttonType == GenericModalData.ButtonType.ThreeButtons);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        // Only the event that spawned this modal configures it; later ones are the spawner's to queue.
        if (data == null && !closing && baseEvent is UIEvent_ShowGenericModal showEvent)
        {
            Configure(showEvent.modalData);
        }
    }

    public void OnButtonOne()
    {
        Close(data?.onButtonOneAction);
    }

    public void OnButtonLeft()
    {
        Close(data?.onButtonLeftAction);
    }

    public void OnButtonRight()
    {
        Close(data?.onButtonRightAction);
    }

    public void OnButtonThree()
    {
        Close(data?.onButtonThreeAction);
    }

    public void OnClose()
    {
        Close(data?.onCloseAction);
    }

    /// <summary>
    /// With keyboard input allowed, Return presses the main button (the only one, or the right one)
    /// and Escape closes, where the modal offers those.
    /// </summary>
    private void Update()
    {
        if (data == null || closing || !data.allowKeyboardInput)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (data.buttonType == GenericModalData.ButtonType.OneButton)
            {
                OnButtonOne();
            }
            else if (data.buttonType != GenericModalData.ButtonType.NoButton)
            {
                OnButtonRight();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Escape) && data.showClose)
        {
            OnClose();
        }
    }

    private void Close(Action action)
    {
        // Set first, so a second press while the modal hides does nothing.
        if (closing)
        {
            return;
        }
        closing = true;
        EventsManager.Instance.SendEvent(new UIEvent_HideGenericModal());
        action?.Invoke();
    }

    private static void SetText(TextMeshProUGUI text, string value)
    {
        if (text != null)
        {
            text.text = value ?? string.Empty;
        }
    }

    private static void SetActive(GameObject target, bool active)
    {
        if (target != null)
        {
            target.SetActive(active);
        }
    }
}
