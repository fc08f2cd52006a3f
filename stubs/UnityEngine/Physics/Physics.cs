// Stand-in for the Unity engine: the physics world; Simulate steps the articulation bodies' joint drives.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool autoSimulation = true;

        /// <summary>Advances every enabled articulation body by step seconds.</summary>
        public static void Simulate(float step)
        {
            if (step <= 0f)
            {
                return;
            }
            foreach (ArticulationBody body in Object.FindObjectsOfType<ArticulationBody>())
            {
                body.Step(step);
            }
        }
    }
}
