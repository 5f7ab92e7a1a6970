// Stand-in for the engine's object model (Object, GameObject, Component, Transform, MonoBehaviour):
// only the members that the game's scripts and the example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Copies the original's name with "(Clone)", its layer, active state, scale and components
        /// with their field values, and puts the copy into the scene at position.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.layer = original.layer;
            copy.activeSelf = original.activeSelf;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.Add(clone);
            }
            return copy;
        }

        /// <summary>
        /// Takes effect at the end of the frame; until then the object stays in the scene.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.destroyed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        public string name;
        public int layer;
        public bool activeSelf = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Add(component);
            return component;
        }

        internal void Add(Component component)
        {
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.started = false;
            }
            if (component is BoxCollider2D collider)
            {
                // A new collider is seen by the physics where it was created.
                collider.physicsPosition = transform.position;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>
        /// Setting the parent keeps the world position and puts the child last.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            return parentTransform.children.IndexOf(this);
        }

        /// <summary>
        /// Orientation only matters to a renderer, which the stand-in doesn't have.
        /// </summary>
        public void Rotate(float x, float y, float z)
        {
        }

        /// <summary>
        /// Walks the children by index, so a child reparented during the loop ends it early
        /// instead of throwing.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((Engine.time + time, this, methodName));
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }
}
