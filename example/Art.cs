using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

// Blank placeholder art and sound: sprites with a size, clips with a length, skeleton data with
// the animation and skin names the game plays.
static class Art
{
    // Every animation src/ plays, with its length in seconds.
    static readonly Dictionary<string, float> Animations = new Dictionary<string, float>
    {
        { "待机", 1f }, { "移动", 0.8f }, { "攻击", 0.6f }, { "死亡", 1f }, { "拳击", 0.5f },
        { "开车", 0.8f }, { "开车不动", 1f }, { "召唤", 1f }, { "毁天灭地", 1.5f }, { "晕", 1f },
        { "出现", 0.8f }, { "出现——待机", 1f },
        // the player's attack is named after the equipped weapon
        { "火麒麟", 0.6f }, { "沙漠之鹰", 0.5f }, { "大砍刀", 0.7f },
    };

    static readonly string[] BaseSkins = { "default", "皮肤1", "皮肤2", "皮肤3" };

    public static Sprite Sprite(string name, int w = 64, int h = 64)
    {
        Sprite s = UnityEngine.Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(.5f, .5f));
        s.name = name;
        return s;
    }

    public static AudioClip Clip(string name, float seconds = 1f)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    public static SkeletonDataAsset Skeleton(params string[] extraSkins)
    {
        List<string> skins = new List<string>(BaseSkins);
        foreach (string s in extraSkins) if (!skins.Contains(s)) skins.Add(s);
        return SkeletonDataAsset.CreateStandIn(skins, new Dictionary<string, float>(Animations));
    }
}
