// Stand-in for the Spine runtime (namespace Spine): not the real package; only what the game calls.
// A skeleton here has skins and timed animations, no bones or meshes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() { return Name; }
    }

    public class Animation
    {
        public Animation(string name, float duration) { Name = name; Duration = duration; }
        public string Name { get; }
        public float Duration { get; set; }
        public override string ToString() { return Name; }
    }

    public class SkeletonData
    {
        public List<Skin> Skins { get; } = new List<Skin>();
        public List<Animation> Animations { get; } = new List<Animation>();
        public Skin DefaultSkin => FindSkin("default");
        // Null for an unknown name.
        public Skin FindSkin(string skinName) { return Skins.Find(s => s.Name == skinName); }
        public Animation FindAnimation(string animationName) { return Animations.Find(a => a.Name == animationName); }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Skin = data.DefaultSkin;
        }
        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }
        public float R = 1f, G = 1f, B = 1f, A = 1f;
        public float ScaleX = 1f;

        public void SetColor(Color color) { R = color.r; G = color.g; B = color.b; A = color.a; }
        public void SetSkin(Skin newSkin) { Skin = newSkin; }
        // Attachments are not modelled, so there is nothing to reset.
        public void SetSlotsToSetupPose() { }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }
        // Track time of the entry before it at which this queued entry starts.
        public float Delay { get; set; }
        public TrackEntry Next { get; internal set; }
        // End of the current loop (or of the one shot), in track time.
        internal float TrackComplete => !Loop || Animation.Duration <= 0f ? Animation.Duration
            : Animation.Duration * ((float)Math.Floor(TrackTime / Animation.Duration) + 1f);
        public override string ToString() { return Animation?.Name ?? "<none>"; }
    }

    public class AnimationState
    {
        private readonly SkeletonData data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();
        public AnimationState(SkeletonData data) { this.data = data; }
        public float TimeScale { get; set; } = 1f;

        private Animation Find(string animationName)
        {
            Animation a = data.FindAnimation(animationName);
            if (a == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return a;
        }

        public TrackEntry GetCurrent(int trackIndex) { return trackIndex < tracks.Count ? tracks[trackIndex] : null; }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
        }

        // Replaces the track's current entry and drops what was queued after it.
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { Animation = Find(animationName), Loop = loop };
            SetCurrent(trackIndex, entry);
            return entry;
        }

        // Queues after the last entry; a delay of 0 or less starts it when that entry completes (plus delay).
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry { Animation = Find(animationName), Loop = loop };
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null) { SetCurrent(trackIndex, entry); return entry; }
            while (last.Next != null) last = last.Next;
            entry.Delay = delay <= 0f ? Math.Max(0f, last.TrackComplete + delay) : delay;
            last.Next = entry;
            return entry;
        }

        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks[i];
                if (current == null) continue;
                current.TrackTime += delta * current.TimeScale;
                while (current.Next != null && current.TrackTime >= current.Next.Delay)
                {
                    TrackEntry next = current.Next;
                    current.Next = null;
                    current = next;
                    tracks[i] = current;
                }
            }
        }

        // Poses are not modelled; the current entries are what a view would show.
        public bool Apply(Skeleton skeleton) { return skeleton != null && tracks.Exists(t => t != null); }
    }
}
