// Stand-in for Unity's UnityAction delegates: the listeners UnityEvents call.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
