/*
 * Stand-in for the Unity engine's player loop, written from how the plug-in and its host call it.
 * Nothing runs by itself: the host calls Engine.Frame or Engine.Run, and each frame advances Time,
 * calls Start once and then Update on the live MonoBehaviours of active scene objects, and resumes
 * coroutines whose wait is over. Resources holds the assets that the host registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Seconds of game time that one frame advances.</summary>
        public const float FrameTime = 0.02f;

        sealed class Routine
        {
            internal MonoBehaviour Owner;
            internal IEnumerator Body;
            internal double ResumeAt;
            internal int Frame;
        }

        static readonly List<Routine> Routines = new List<Routine>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> Messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            Time.Advance(FrameTime);
            foreach (var go in GameObject.Scene.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go._components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || !mb.enabled || mb._destroyed) continue;
                    if (!mb._started)
                    {
                        mb._started = true;
                        Send(mb, "Start");
                    }
                    if (!mb._destroyed) Send(mb, "Update");
                }
            }
            foreach (var r in Routines.ToArray())
            {
                if (r.Frame == Time.frameCount || Time.time < r.ResumeAt) continue;
                if (r.Owner == null || !r.Owner.gameObject.activeInHierarchy || !Step(r)) Stop(r);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { Owner = owner, Body = body, Frame = Time.frameCount };
            if (Step(r)) Routines.Add(r);
            else (body as IDisposable)?.Dispose();
            return new Coroutine();
        }

        static bool Step(Routine r)
        {
            if (!r.Body.MoveNext()) return false;
            r.ResumeAt = r.Body.Current is WaitForSeconds wait ? Time.time + wait.Seconds : Time.time;
            return true;
        }

        static void Stop(Routine r)
        {
            Routines.Remove(r);
            (r.Body as IDisposable)?.Dispose();
        }

        /// <summary>Calls a message method such as Awake or Update, public or not; an exception is
        /// printed as the engine's console would and the frame goes on.</summary>
        internal static void Send(Component c, string message)
        {
            var key = new KeyValuePair<Type, string>(c.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (Type t = c.GetType(); method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = method;
            }
            try
            {
                method?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public static class Time
    {
        static double _time;

        public static int frameCount { get; private set; }
        public static float time => (float)_time;
        public static float unscaledTime => (float)_time;
        public static float realtimeSinceStartup => (float)_time;

        internal static void Advance(float dt)
        {
            frameCount++;
            _time += dt;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out var a) ? a as T : null;

        /// <summary>
        /// The host's way to make an object an asset: loadable by path, and for a game object, its
        /// whole hierarchy leaves the scene (no frames, not found).
        /// </summary>
        public static void Add(string path, Object asset)
        {
            Assets[path] = asset;
            if (asset is GameObject go)
                foreach (var t in go.GetComponentsInChildren<Transform>(true)) GameObject.Scene.Remove(t.gameObject);
        }
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        ChineseSimplified,
        ChineseTraditional
    }

    public static class Application
    {
        public static SystemLanguage systemLanguage => SystemLanguage.English;
    }
}
