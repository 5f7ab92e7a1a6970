// Stand-in for the engine's sound, sprite and text components, and for scene loading. There is no
// renderer or mixer: a sound prints its name, sprites and texts only hold their values.
using System;

namespace UnityEngine
{
    public class AudioSource : Component
    {
        public float clipLength;
        double end;

        public bool isPlaying
        {
            get { return Engine.time < end; }
        }

        public void Play()
        {
            Console.WriteLine("sound: " + gameObject.name);
            end = Engine.time + clipLength;
        }
    }

    /// <summary>
    /// A name only: the art is a blank placeholder.
    /// </summary>
    public class Sprite
    {
        public string name;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool enabled = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static string active;

        public static Scene GetActiveScene()
        {
            return new Scene { name = active };
        }

        /// <summary>
        /// Destroys every object of the scene and builds it again with the host's builder.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject obj in Engine.objects)
            {
                obj.inScene = false;
            }
            Engine.objects.Clear();
            Engine.destroyed.Clear();
            active = sceneName;
            Engine.scenes[sceneName]();
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
