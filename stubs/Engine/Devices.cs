// Stand-in for Unity's input, camera, sound, particles, animator and asset types: no device,
// renderer or mixer here; they keep the state the scripts set and read. The example and the tests
// press buttons and move the pointer as a player's hands would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;

        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => up.Contains(buttonName);

        /// <summary>A player presses (true) or lets go of (false) a button before the next frame.</summary>
        public static void SetButton(string buttonName, bool pressed)
        {
            if (pressed && held.Add(buttonName)) down.Add(buttonName);
            if (!pressed && held.Remove(buttonName)) up.Add(buttonName);
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
            touches = new Touch[0];
        }
    }

    /// <summary>A perspective camera over a fixed 1280 x 720 screen.</summary>
    public class Camera : Behaviour
    {
        public const float pixelWidth = 1280, pixelHeight = 720;
        public float fieldOfView = 60;

        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);

        float Scale => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (2 * pos.x / pixelWidth - 1) * Scale * pixelWidth / pixelHeight, y = (2 * pos.y / pixelHeight - 1) * Scale;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((p.x / p.z / Scale * pixelHeight / pixelWidth + 1) * pixelWidth / 2, (p.y / p.z / Scale + 1) * pixelHeight / 2, p.z);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        float vol = 1;
        public AudioClip clip;
        public float pitch = 1;
        public bool isPlaying { get; private set; }
        public float volume { get => vol; set => vol = Math.Clamp(value, 0f, 1f); }
        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip oneShot) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>Remembers the triggers and floats set. A trigger can be given the message its clip's event
    /// sends to this object and the delay; a chain of the same trigger, each set before the last clip
    /// ended, walks down the list of messages (a combo's clips), keeping to the last.</summary>
    public class Animator : Behaviour
    {
        public List<string> triggers = new List<string>();
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        List<ClipEvent> events = new List<ClipEvent>();

        [Serializable]
        class ClipEvent
        {
            public string trigger;
            public string[] messages;
            public float delay, length;
            public int step;
            public double ends;
        }

        public void AddEvent(string trigger, float delay, float length, params string[] messages)
            => events.Add(new ClipEvent { trigger = trigger, delay = delay, length = length, messages = messages });

        public void SetFloat(string name, float value) => floats[name] = value;

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            foreach (var e in events.Where(e => e.trigger == name).ToList())
            {
                e.step = Time.now < e.ends ? e.step + 1 : 0;
                e.ends = Time.now + e.length;
                var message = e.messages[Math.Min(e.step, e.messages.Length - 1)];
                Engine.Schedule(this, e.delay, 0, null, () => Engine.SendMessage(gameObject, message));
            }
        }
    }

    public class Mesh : Object { }
    public class Material : Object { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) => this.text = text;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }
}
