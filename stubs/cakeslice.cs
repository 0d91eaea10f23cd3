// Stand-in for the cakeslice outline package: the game imports the namespace and uses none of it.
namespace cakeslice
{
    public class Outline : UnityEngine.MonoBehaviour { }
}
