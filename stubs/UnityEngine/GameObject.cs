// Stand-in for the Unity engine API (not Unity itself): GameObject, a named holder of components.
// Every GameObject registers itself with UnityEngine.StandIn.EngineLoop when created, which then
// runs its components' Start/Update and their coroutines.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject
    {
        private readonly string _name;
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            _name = name;
            EngineLoop.Register(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            _components.Add(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in _components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal List<Component> SnapshotComponents()
        {
            return new List<Component>(_components);
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
