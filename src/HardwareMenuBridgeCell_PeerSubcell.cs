/*
 * Gives one peer controller's row under a bridge: it shows the controller's name and status, and
 * one of four backgrounds. The owning bridge cell chooses the background from the row's position
 * in the list.
 */
using CalveVan;
using TMPro;
using JalveVio.Core.Events;
using UnityEngine;

public class HardwareMenuBridgeCell_PeerSubcell : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI peerNameText;
    [SerializeField] ControllerStatusIndicator statusIndicator;
    [SerializeField] GameObject bgBottom;
    [SerializeField] GameObject bgTop;
    [SerializeField] GameObject bgCenter;
    [SerializeField] GameObject bgSolo;
    SerialController associatedController;

    public void Configure(SerialController controller)
    {
        peerNameText.text = controller.Name;
        associatedController = controller;
        statusIndicator.Configure(associatedController);
    }

    /// <summary>
    /// Each SetBG method turns on exactly one of the four background objects and turns off the
    /// other three.
    /// </summary>
    public void SetBGSolo()
    {
        bgBottom.SetActive(false);
        bgTop.SetActive(false);
        bgCenter.SetActive(false);
        bgSolo.SetActive(true);
    }

    public void SetBGTop()
    {
        bgBottom.SetActive(false);
        bgTop.SetActive(true);
        bgCenter.SetActive(false);
        bgSolo.SetActive(false);
    }

    public void SetBGBottom()
    {
        bgBottom.SetActive(true);
        bgTop.SetActive(false);
        bgCenter.SetActive(false);
        bgSolo.SetActive(false);
    }

    public void SetBGCenter()
    {
        bgBottom.SetActive(false);
        bgTop.SetActive(false);
        bgCenter.SetActive(true);
        bgSolo.SetActive(false);
    }
}
