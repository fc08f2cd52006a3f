using System.Collections.Generic;

/// <summary>
/// Undo step for unlocking custom models (each root and all parts under it). Made after the unlock.
/// </summary>
public class CustomModelsUnlockedCommandState : PartCommandState
{
    public List<CustomModel> rootModels;

    public CustomModelsUnlockedCommandState(List<CustomModel> rootModels)
    {
        this.rootModels = rootModels ?? new List<CustomModel>();
        target = this.rootModels.Count > 0 ? this.rootModels[0] : null;
    }

    public override void Apply()
    {
        CustomModelManager.Instance.UnlockParts(rootModels);
    }

    public override void Revert()
    {
        CustomModelManager.Instance.RestoreLockOnParts(rootModels);
    }

    public override bool IsEquivilent()
    {
        return rootModels.Count == 0;
    }

    public override string GetName()
    {
        return "Custom Models Unlocked";
    }
}
