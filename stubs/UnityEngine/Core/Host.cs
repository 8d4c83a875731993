// Stand-in for the engine's player loop (Host: stand-in-only calls): not the engine; only what the game calls.
// The host runs frames, resets the world and gives the stand-in its scenes, resources and pointer state.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        // EventSystem.current.IsPointerOverGameObject() returns it.
        public static bool PointerOverUI;
        // Every exception that a lifecycle method, coroutine or scene builder threw (each is also logged).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static GameObject prefabHolder;
        // A hidden, inactive holder for prefab assets, made on demand (again after Reset). What is under it
        // never runs, is never found by the Find calls (not even with FindObjectsInactive.Include) and
        // survives scene loads; Instantiate makes active clones of it.
        public static Transform PrefabRoot
        {
            get
            {
                if (!Object.Alive(prefabHolder))
                {
                    prefabHolder = new GameObject("PrefabRoot");
                    prefabHolder.SetActive(false);
                    prefabHolder.keepOnLoad = true;
                }
                return prefabHolder.transform;
            }
        }
        internal static bool IsAsset(GameObject g) => Object.Alive(prefabHolder) && ReferenceEquals(g.transform.root, prefabHolder.transform);

        // One frame: time, Start, fixed steps, Update, coroutines, LateUpdate, triggers, destroys,
        // a pending scene load, then the end of the input frame.
        public static void Frame(float dt = 1f / 60f)
        {
            Time.BeginFrame(dt);
            World.StartPending();
            while (Time.TakeFixedStep())
            {
                Time.inFixedStep = true;
                try { World.RunPhase(h => h.FixedUpdate); }
                finally { Time.inFixedStep = false; }
            }
            World.RunPhase(h => h.Update);
            Coroutines.Tick();
            World.RunPhase(h => h.LateUpdate);
            try { Physics.StepTriggers(); }
            catch (Exception e) { Debug.LogException(e); }
            World.FlushDestroys();
            SceneManager.LoadPending();
            InputSystem.InputHost.EndFrame();
        }

        // Frames of 1/60 s until `seconds` of unscaled time have passed.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 60f - 1e-3f);
            for (int i = 0; i < frames; i++) Frame(1f / 60f);
        }

        // A fresh world: no objects (no messages sent), time at zero with timeScale 1, no resources,
        // no pending load or destroy. Registered scene builders stay.
        public static void Reset()
        {
            World.Clear();
            Time.Reset();
            Resources.Clear();
            SceneManager.Reset();
            Application.ResetQuit();
            PointerOverUI = false;
            Exceptions.Clear();
            Physics.ResetWorld();
            InputSystem.InputHost.ResetState();
        }

        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);
        // Resources.LoadAll<T>(folder) returns the assets of type T added under that folder (or at it).
        public static void AddResource(string path, Object asset) => Resources.Add(path, asset);
    }
}
