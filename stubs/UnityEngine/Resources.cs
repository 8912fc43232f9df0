// Stand-in for Unity's Resources: finds every loaded object of a type, inactive and hidden ones included.
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Find(typeof(T), true).Cast<T>().ToArray();
    }
}
