using JalveVio.Bottango.Articulation;

/// <summary>
/// Undo step for how much of a sphere is kept. endingHemisphere is set by the caller once the
/// edit is done.
/// </summary>
public class SphereHemisphereCommandState : StructureCommandState
{
    public StructureSphere sphere;
    public float startingHemisphere;
    public float endingHemisphere;

    public SphereHemisphereCommandState(StructureSphere sphere)
    {
        target = sphere;
        this.sphere = sphere;
        startingHemisphere = sphere.Hemisphere;
        endingHemisphere = startingHemisphere;
    }

    public override void Apply()
    {
        sphere.Hemisphere = endingHemisphere;
    }

    public override void Revert()
    {
        sphere.Hemisphere = startingHemisphere;
    }

    public override bool IsEquivilent()
    {
        return startingHemisphere == endingHemisphere;
    }

    public override string GetName()
    {
        return "Hemisphere";
    }
}
