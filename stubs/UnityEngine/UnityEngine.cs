// Stand-in for the Unity engine's UnityEngine assembly: only the members that the plugin, the
// game stand-in and the example call. GameObject calls Awake and then Start on a component it adds,
// as the engine does; fonts are plain named objects, nothing is rendered.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            foreach (string message in new[] { "Awake", "Start" })
                component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null)
                    ?.Invoke(component, null);
            return component;
        }

        // No child objects here: the components on this object are all there is.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return components.OfType<T>().ToArray();
        }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font { name = fontname };
        }
    }

    public static class Resources
    {
        // The engine has one built-in font; any other path gives null.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            return path == "LegacyRuntime.ttf" && typeof(T) == typeof(Font)
                ? (T)(Object)new Font { name = "LegacyRuntime" }
                : null;
        }
    }
}
