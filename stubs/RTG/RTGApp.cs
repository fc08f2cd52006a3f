// Stand-in for Runtime Transform Gizmos: the app object that callers switch on and off.
namespace RTG
{
    public class RTGApp : MonoSingleton<RTGApp>
    {
    }
}
