/*
 * Shows the lock indicator for one part in one of four states: missing file, lost model
 * connection, locked or unlocked. For custom models, SetUI checks the failure cases first, in
 * order. Each failure shows only its own message panel and returns. Otherwise the message panels
 * are hidden and the locked or unlocked panel is chosen. Configure stores the part and builds the
 * UI. HandleEvent rebuilds it whenever any part's lock changes.
 */
using UnityEngine;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Bottango;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class ModelLockCell : BaseMenu
{
    public GameObject lockedParent;
    public GameObject unlockedParent;
    public GameObject noConnectionParent;
    public GameObject missingFileParent;
    public TextMeshProUGUI noConnectionText;
    public TextMeshProUGUI missingFileText;

    Part target;

    public void Configure(Part target)
    {
        base.Configure();
        this.target = target;

        SetUI();
    }

    public void HandleUnlockClick()
    {
        // The cell does not unlock anything itself; the part's view decides what happens.
        target.partView.HandleLockedEditAttempted();
    }

    private void SetUI()
    {
        // The order matters. A media entry with no match comes first, then media that fails
        // validation, then a lost connection inside the model. Only the first match is shown.
        if(target is CustomModel)
        {
            CustomModel customModel = target as CustomModel;
            //tell user to import the file
            if (CustomModelManager.Instance.GetCustomModelMediaForPath(customModel.mediaPath) == null)
            {
                lockedParent.SetActive(false);
                unlockedParent.SetActive(false);
                noConnectionParent.SetActive(false);
                missingFileParent.SetActive(true);
                missingFileText.text = "Imported Model with path <i>" + customModel.mediaPath.GetPath() + " </i>was deleted. Reimport to fix.";
                return;
            }
            //tell user to re-add the file with the same name
            else if (CustomModelManager.Instance.MediaIsValid(customModel.mediaPath).isValid == false)
            {
                lockedParent.SetActive(false);
                unlockedParent.SetActive(false);
                noConnectionParent.SetActive(false);
                missingFileParent.SetActive(true);
                missingFileText.text = "Imported model <i>" + customModel.mediaPath.GetName() + "</i> is missing.";
                return;
            }
            //tell user the model is missing parts
            else if(((target.partView as CustomModelView).modelConnectionLost == true))
            {                 
                lockedParent.SetActive(false);
                unlockedParent.SetActive(false);
                noConnectionParent.SetActive(true);
                missingFileParent.SetActive(false);
                noConnectionText.text = "Cannot Find Path in Imported Model: <I>" + target.ModelInternalPath;
                return;
            }
        }
        // Reached when no failure case applied, so both message panels are hidden before the lock
        // state is shown.
        noConnectionParent.SetActive(false);
        missingFileParent.SetActive(false);

        //a root model shows as locked as soon as any of its child parts is locked
        if (target is CustomModel && (target as CustomModel).isRoot)
        {
            // For example, an unlocked root with one locked child part anywhere below it still
            // shows as locked.
            foreach (var part in PartDepot.Instance.GetAllChildPartsRecursive(target))
            {
                if(part.Locked == true)
                {
                    lockedParent.SetActive(true);
                    unlockedParent.SetActive(false);
                    return;
                }
            }
        }

        // Non-root parts, and roots with no locked descendant, show their own lock flag.
        lockedParent.SetActive(target.Locked);
        unlockedParent.SetActive(!target.Locked);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        // Reacts to lock changes on any part, because a child's lock can change a root model's
        // indicator.
        if (baseEvent is UIEvent_PartLockChanged)
        {
            SetUI();
        }
    }
}
