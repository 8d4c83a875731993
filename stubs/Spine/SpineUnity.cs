// Stand-in for spine-unity (namespace Spine.Unity): not the real package; only what the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        [SerializeField] private List<string> skinNames = new List<string>();
        [SerializeField] private List<string> animationNames = new List<string>();
        [SerializeField] private List<float> animationDurations = new List<float>();
        [NonSerialized] private SkeletonData data;

        // Stand-in-only: skeleton data with these skins and these animations (name -> seconds).
        public static SkeletonDataAsset CreateStandIn(IEnumerable<string> skinNames, IDictionary<string, float> animationDurations)
        {
            var asset = CreateInstance<SkeletonDataAsset>();
            if (skinNames != null) asset.skinNames.AddRange(skinNames);
            if (animationDurations != null)
                foreach (var kv in animationDurations) { asset.animationNames.Add(kv.Key); asset.animationDurations.Add(kv.Value); }
            return asset;
        }

        /// <summary>
        /// quiet is ignored: the data is built from the lists above and cannot fail to load, so
        /// there is nothing to report.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (data != null) return data;
            data = new SkeletonData();
            foreach (var s in skinNames) if (data.FindSkin(s) == null) data.Skins.Add(new Skin(s));
            // A "default" skin is added when none is listed, so DefaultSkin is never null here,
            // unlike Spine data, whose default skin can be null.
            if (data.FindSkin("default") == null) data.Skins.Insert(0, new Skin("default"));
            for (int i = 0; i < animationNames.Count; i++) data.Animations.Add(new Animation(animationNames[i], animationDurations[i]));
            return data;
        }
    }

    internal static class SkeletonBuilder
    {
        // A skeleton and state from the asset; an unknown initial skin leaves the default skin on.
        public static void Build(SkeletonDataAsset asset, string initialSkinName, out Skeleton skeleton, out AnimationState state)
        {
            skeleton = null; state = null;
            if (asset == null) return;
            SkeletonData data = asset.GetSkeletonData(false);
            skeleton = new Skeleton(data); state = new AnimationState(data);
            Skin skin = string.IsNullOrEmpty(initialSkinName) ? null : data.FindSkin(initialSkinName);
            if (skin != null) skeleton.SetSkin(skin);
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        // Not copied by Instantiate: a clone builds its own on Awake.
        [NonSerialized] public Skeleton skeleton;
        [NonSerialized] private AnimationState state;

        public bool valid => skeleton != null;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public AnimationState AnimationState { get { Initialize(false); return state; } }

        // Builds the skeleton and state from skeletonDataAsset (again when overwrite is set).
        public void Initialize(bool overwrite, bool quiet = false)
        {
            if (valid && !overwrite) return;
            SkeletonBuilder.Build(skeletonDataAsset, initialSkinName, out skeleton, out state);
        }

        private void Awake() { if (skeletonDataAsset != null) Initialize(false); }

        private void Update()
        {
            if (!valid) return;
            state.Update(Time.deltaTime);
            state.Apply(skeleton);
        }
    }

    public class SkeletonGraphic : Graphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        [NonSerialized] private Skeleton skeleton;
        [NonSerialized] private AnimationState state;

        public bool IsValid => skeleton != null;
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite) return;
            SkeletonBuilder.Build(skeletonDataAsset, initialSkinName, out skeleton, out state);
        }

        private void Awake() { if (skeletonDataAsset != null) Initialize(false); }

        // Advances the animation by deltaTime; Update(0) just reapplies it.
        public void Update(float deltaTime)
        {
            if (!IsValid) return;
            state.Update(deltaTime);
            state.Apply(skeleton);
        }

        private void LateUpdate() { Update(Time.deltaTime); }
    }
}
