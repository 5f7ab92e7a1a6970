// Stand-in for the engine's player loop, which the host drives: it holds the scene's objects, the
// game clock, pending Invokes and Destroys, and runs the scripts' callbacks one frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Scene builders by scene name, for SceneManager.LoadScene.
        /// </summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        internal static readonly List<(double due, MonoBehaviour behaviour, string method)> invokes = new List<(double, MonoBehaviour, string)>();
        internal static double time;
        static double fixedTime;

        /// <summary>
        /// Takes a host-built object out of the scene, to serve as a prefab for Instantiate.
        /// </summary>
        public static void MakePrefab(GameObject prefab)
        {
            objects.Remove(prefab);
            prefab.inScene = false;
        }

        /// <summary>
        /// Runs one frame with the named keys held: the fixed steps now due, Start and Update, the
        /// Invokes now due, then the frame's Destroys.
        /// </summary>
        public static void Frame(params string[] keys)
        {
            Input.Hold(keys);
            time += 1.0 / Application.targetFrameRate;
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                Run("FixedUpdate");
                foreach (GameObject obj in objects)
                {
                    foreach (BoxCollider2D collider in obj.components.OfType<BoxCollider2D>())
                    {
                        collider.physicsPosition = obj.transform.position;
                    }
                }
            }
            Run("Update");
            foreach (var invoke in invokes.Where(i => i.due <= time + 1e-9).OrderBy(i => i.due).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.behaviour.gameObject.inScene)
                {
                    Call(invoke.behaviour, invoke.method);
                }
            }
            foreach (GameObject obj in destroyed)
            {
                obj.inScene = false;
                objects.Remove(obj);
                obj.transform.parent = null;
            }
            destroyed.Clear();
        }

        static void Run(string method)
        {
            foreach (GameObject obj in objects.ToList())
            {
                foreach (MonoBehaviour behaviour in obj.components.OfType<MonoBehaviour>().ToList())
                {
                    if (obj.inScene && obj.activeInHierarchy && behaviour.enabled)
                    {
                        if (!behaviour.started)
                        {
                            behaviour.started = true;
                            Call(behaviour, "Start");
                        }
                        Call(behaviour, method);
                    }
                }
            }
        }

        /// <summary>
        /// Calls a script's method by name, public or not; an exception is printed and the frame
        /// goes on.
        /// </summary>
        static void Call(MonoBehaviour behaviour, string method)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }
}
