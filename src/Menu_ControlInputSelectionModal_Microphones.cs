/*
 * Lists the system's microphones as cells and refreshes the list every three seconds while the
 * panel is active. Each refresh adds cells for new device names and destroys cells for names that
 * are gone. It scans the active control scheme for a microphone already used by a map other than
 * the one being rebound. If one is found, a warning shows, that microphone's cell moves to the
 * top, and new cells for every other device are configured with used set to true. Show starts the
 * refresh cycle, and OnDestroy cancels a pending refresh.
 */
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Transitionable;
using JalveVio.Core.Utility;
using UnityEngine;

public class Menu_ControlInputSelectionModal_Microphones : MonoBehaviour
{
    [SerializeField] private Transform microphoneListParent;
    [SerializeField] private GameObject microphoneCellTemplate;
    [SerializeField] private GameObject warning;
    [SerializeField] private TransitionableObject transition;
    [SerializeField] private Dictionary<string, ControlMapSelectionMicrophoneSubcell> spawnedMicrophoneCells = new Dictionary<string, ControlMapSelectionMicrophoneSubcell>();

    LiveControlMapEditInstance editInstance;
    Menu_ControlInputSelectionModal inputSelectionModal;
    DelayedCallManager.Call loop;

    public void Configure(LiveControlMapEditInstance editInstance, Menu_ControlInputSelectionModal inputSelectionModal)
    {
        this.editInstance = editInstance;
        this.inputSelectionModal = inputSelectionModal;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        transition.Show();
        UpdateMicrophoneList();
    }

    public void Hide()
    {
        transition.Hide(true, () =>
        {
            gameObject.SetActive(false);
        });
    }

    public void OnBack()
    {
        // Hides this list with its transition and hands back to the parent modal, which shows the
        // device list.
        transition.Hide();
        inputSelectionModal.OnBack();
    }

    public void OnDestroy()
    {
        if (loop != null)
        {
            DelayedCallManager.Instance.CancelCall(loop);
        }
    }

    public void UpdateMicrophoneList()
    {
        // Empty means no other map uses a microphone; the map being rebound is skipped so its own
        // microphone does not count.
        string usedMicName = string.Empty;

        List<ILiveControlMap> controlMaps = ControlSchemeManager.Instance.activeControlScheme.GetControlMaps(true);
        foreach (var controlMap in controlMaps)
        {
            List<int> bindingIndexes = controlMap.GetAllBindingIndexes(false);
            for (int i = 0; i < bindingIndexes.Count; i++)
            {
                if(controlMap.GetInputProviderAtBindingIndex(bindingIndexes[i]) is ControlMapInputProvider_Audio audioProvider && audioProvider.useMicrophone && editInstance.rebindingControlMap != controlMap)
                {
                    usedMicName = audioProvider.microphoneDeviceName;
                    // break only leaves the binding loop; later maps can still overwrite the name,
                    // so the last match wins.
                    break;
                }
            }
        }

        warning.SetActive(usedMicName != string.Empty);
        microphoneCellTemplate.SetActive(true);
        // Only names without a cell are configured, so an existing cell keeps the used flag it got
        // when it was created.
        foreach (var device in Microphone.devices)
        {
            if (!spawnedMicrophoneCells.ContainsKey(device))
            {
                GameObject spawned = GameObject.Instantiate(microphoneCellTemplate, microphoneListParent);
                spawned.transform.SetAsLastSibling();
                ControlMapSelectionMicrophoneSubcell cell = spawned.GetComponent<ControlMapSelectionMicrophoneSubcell>();
                bool used = false;
                if(usedMicName != string.Empty)
                {
                    if(device != usedMicName)
                    {
                        used = true;
                    }
                    else // top of list if already used mic
                    {
                        spawned.transform.SetAsFirstSibling();
                    }
                }

                cell.Configure(device, editInstance, used);
                spawnedMicrophoneCells.Add(device, cell);
            }
        }

        // Names are collected first and removed afterwards, because removing from the dictionary
        // while enumerating its keys would throw.
        List<string> toKill = new List<string>();
        foreach (var device in spawnedMicrophoneCells.Keys)
        {
            bool found = false;
            foreach (var currentDevice in Microphone.devices)
            {
                if(currentDevice == device)
                {
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                toKill.Add(device);
            }
        }
        foreach (var item in toKill)
        {
            Destroy(spawnedMicrophoneCells[item].gameObject);
            spawnedMicrophoneCells.Remove(item);
        }

        microphoneCellTemplate.SetActive(false);
        // At most one refresh is pending at a time. loop is cleared when the call fires, and the
        // cycle stops once the panel is inactive or gone.
        if(loop == null)
        {
            loop = DelayedCallManager.Instance.DelayedCall(3.0f, () =>
            {
                loop = null;
                if(gameObject == null)
                {
                    return;
                }
                if(!gameObject.activeInHierarchy)
                {
                    return;
                }
                UpdateMicrophoneList();
            });
        }
    }
}
