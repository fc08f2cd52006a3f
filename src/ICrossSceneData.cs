/// <summary>
/// Keyed data contract that exposes a string key through GetKey.
/// </summary>
public interface ICrossSceneData
{
    string GetKey();
}
