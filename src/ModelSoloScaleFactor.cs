/*
 * Edits the soloed model's scale factor and commits the value only when the input loses focus. The
 * setter lambda clamps the parsed value and stores it in holderVal. On focus end, a canceled edit
 * resets holderVal; otherwise a changed value is sent to UpdateSoloedScale.
 */
using JalveVio.Core.UI;
using UnityEngine;

public class ModelSoloScaleFactor : BaseMenu
{
    [SerializeField] private StudioFloatInputField scaleInput;

    public override void Configure()
    {
        base.Configure();

        float holderVal = CustomModelManager.Instance.soloedModel.scaleFactor;

        scaleInput.Configure(
            () => { return CustomModelManager.Instance.soloedModel.scaleFactor; },
            (float parsed) => 
            { 
                // Values at or below 0.01 become 0.01, so entering 0 or -2 stores 0.01.
                if(parsed <= 0.01f)
                {
                    parsed = 0.01f;
                }

                holderVal = parsed; 
            },
            () => { return null; },
            (cs, val) => { });

        scaleInput.OnFocusEnd += () => 
        {
            if (scaleInput.inputField.wasCanceled)
            {
                holderVal = CustomModelManager.Instance.soloedModel.scaleFactor;
                return;
            }

            // Approximately skips the update when the edited value equals the current scale.
            if (!Mathf.Approximately(holderVal, CustomModelManager.Instance.soloedModel.scaleFactor))
            {
                CustomModelManager.Instance.UpdateSoloedScale(holderVal);
            }
        };
    }
}
