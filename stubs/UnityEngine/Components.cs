// Stand-in for the Unity engine: the built-in components the game uses. Nothing is drawn or heard:
// the host prints the state, an AudioSource prints a line when it starts playing and a ParticleSystem when it plays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize;

        public static Camera main => Scene.Active<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
    }

    public class Material
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.GetValueOrDefault(name);

        public void SetColor(string name, Color value) => colors[name] = value;

        public Color GetColor(string name) => colors.GetValueOrDefault(name);
    }

    public class Renderer : Component
    {
        Material ownMaterial;

        /// <summary>
        /// Reading this the first time creates an empty Material with no properties set, so
        /// GetFloat gives 0 and GetColor gives an all-zero colour; Unity instead gives a copy of
        /// the renderer's shared material.
        /// </summary>
        public Material material { get => ownMaterial ??= new Material(); set => ownMaterial = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = new Color(1, 1, 1);
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        Color startColor = new Color(1, 1, 1);

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        public void Play()
        {
            isPlaying = true;
            System.Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Particles: {0} ({1:0.00}, {2:0.00}, {3:0.00})",
                name, startColor.r, startColor.g, startColor.b));
        }

        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public Color startColor { get => system.startColor; set => system.startColor = value; }
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, AnimationEvent> clips = new Dictionary<string, AnimationEvent>();
        List<(double due, AnimationEvent animationEvent)> playing = new List<(double, AnimationEvent)>();

        // Host: a clip, played by the trigger of its name, that sends its event at the event's time
        public void AddClip(string name, AnimationEvent animationEvent) => clips[name] = animationEvent;

        public void SetTrigger(string name)
        {
            if (clips.TryGetValue(name, out AnimationEvent animationEvent))
            {
                playing.Add((Scene.time + animationEvent.time, animationEvent));
            }
        }

        internal void Tick()
        {
            foreach (var clip in playing.Where(p => Scene.time >= p.due).ToList())
            {
                playing.Remove(clip);
                gameObject.Send(clip.animationEvent.functionName, clip.animationEvent.intParameter);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        // Host: the reach of the collider, whatever its shape
        public float radius = 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
    }

    public class PolygonCollider2D : Collider2D
    {
    }

    public class AudioSource : Behaviour
    {
        double? scheduled;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            System.Console.WriteLine("Sound: " + name);
        }

        public void PlayScheduled(double time) => scheduled = time;

        public void Stop()
        {
            isPlaying = false;
            scheduled = null;
        }

        /// <summary>
        /// A scheduled sound starts on the first tick at or after its due time, so it can start up
        /// to one tick late; Unity starts it exactly at that time.
        /// </summary>
        internal void Tick()
        {
            if (scheduled <= AudioSettings.dspTime)
            {
                scheduled = null;
                Play();
            }
        }
    }
}
