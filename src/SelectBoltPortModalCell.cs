/*
 * Displays one port name and, when clicked, passes that name back to the owning port modal, which
 * Configure must set first.
 */
using TMPro;
using UnityEngine;

public class SelectBoltPortModalCell : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text = null;
    Menu_SelectBoltPortModal modal;

    public void Configure(string port, Menu_SelectBoltPortModal modal)
    {
        text.text = port;
        this.modal = modal;
    }

    public void HandleClick()
    {
        modal.HandleClick(text.text);
    }
}
