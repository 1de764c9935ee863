// Stand-in for the Unity engine: game objects that hold components, and an Animator that keeps
// the state each of its named layers plays.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        // As in Unity, adding a component runs its Awake once.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
    }

    public class Animator : Component
    {
        public readonly List<string> layerNames = new List<string>();
        public readonly Dictionary<int, string> layerStates = new Dictionary<int, string>();

        public int GetLayerIndex(string layerName)
        {
            return layerNames.IndexOf(layerName);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer)
        {
            // Unlike Unity, which blends over the given duration and takes layer -1 to mean the
            // first layer holding the state, this stub ignores the duration and stores the state
            // under the given key at once.
            layerStates[layer] = stateName;
        }
    }
}
