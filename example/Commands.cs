using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The typed commands: each runs frames of 1/60 s and gives input as a player would.
static class Commands
{
    const float Dt = 1f / 60f;
    public const string Usage = "commands: wait S | click NAME | key K [S] | pointer X Y [S [X2 Y2]] | ui on|off | drag FROM TO | slider NAME V | show | quit";

    // A player acts only on what has been drawn: after a scene load, or before a UI event (a panel
    // opened in the last frame has not run Start yet), one frame runs first.
    static bool sceneFresh;
    public static void OnSceneLoaded(Scene s, LoadSceneMode m) => sceneFresh = true;
    static void Settle(bool always = false) { if (sceneFresh || always) { sceneFresh = false; Host.Frame(Dt); } }

    public static void Run(string line, TextWriter output)
    {
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        try
        {
            string c = a[0].ToLowerInvariant();
            if (c != "show" && c != "wait") Settle(c == "click" || c == "drag" || c == "slider");
            switch (c)
            {
                case "wait" when a.Length == 2: Host.Run(F(a[1])); return;
                case "click" when a.Length == 2: Click(a[1], output); return;
                case "key" when a.Length >= 2: KeyPress(a[1], a.Length > 2 ? F(a[2]) : 0f, output); return;
                case "pointer" when a.Length >= 3:
                    PointerPress(new Vector2(F(a[1]), F(a[2])), a.Length > 3 ? F(a[3]) : 0f, a.Length > 5 ? new Vector2(F(a[4]), F(a[5])) : (Vector2?)null); return;
                case "ui" when a.Length == 2 && (a[1] == "on" || a[1] == "off"): Host.PointerOverUI = a[1] == "on"; return;
                case "drag" when a.Length == 3: Drag(a[1], a[2], output); return;
                case "slider" when a.Length == 3: SetSlider(a[1], F(a[2]), output); return;
                case "show": Show(output); return;
                case "quit": return;
            }
        }
        catch (FormatException) { }
        output.WriteLine(Usage);
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Runs frames for `seconds` (at least one), calling `each` before every frame.
    static void Hold(float seconds, Action each = null)
    {
        float t = 0f;
        do { each?.Invoke(); Host.Frame(Dt); t += Dt; } while (t < seconds - 1e-4f);
    }

    static GameObject Named(string name, TextWriter output)
    {
        GameObject go = GameObject.Find(name);
        if (go == null || !go.activeInHierarchy) output.WriteLine($"error: no active object named '{name}'");
        return go != null && go.activeInHierarchy ? go : null;
    }

    static PointerEventData Event(Vector2 pos) => new PointerEventData(EventSystem.current) { position = pos };

    static Vector2 Centre(GameObject go) { Vector3 p = go.transform.position; return new Vector2(p.x, p.y); }

    // A click as the event system sends it: down (and one frame held) and up if it listens, then click.
    static void Click(string name, TextWriter output)
    {
        GameObject go = Named(name, output);
        if (go == null) return;
        PointerEventData e = Event(Centre(go));
        IPointerDownHandler[] downs = go.GetComponents<IPointerDownHandler>();
        if (downs.Length > 0)
        {
            foreach (var h in downs) h.OnPointerDown(e);
            Host.Frame(Dt);
            foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        }
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
        Host.Frame(Dt);
    }

    static void KeyPress(string name, float seconds, TextWriter output)
    {
        if (!Enum.TryParse(name, true, out Key key) || int.TryParse(name, out _)) { output.WriteLine($"error: unknown key '{name}'"); return; }
        InputHost.Press(key);
        Hold(seconds);
        InputHost.Release(key);
    }

    // The topmost (smallest) active UI element under the point that takes pointer presses.
    static GameObject UiAt(Vector2 p)
    {
        GameObject best = null; float bestArea = float.MaxValue;
        foreach (Component c in UnityEngine.Object.FindObjectsByType<Component>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (!(c is IPointerDownHandler) || !(c is Behaviour b && b.enabled) || !c.gameObject.activeInHierarchy) continue;
            RectTransform rt = c.transform as RectTransform;
            if (rt == null) continue;
            Vector2 size = rt.sizeDelta, centre = Centre(c.gameObject);
            float area = size.x * size.y;
            if (Mathf.Abs(p.x - centre.x) <= size.x / 2 && Mathf.Abs(p.y - centre.y) <= size.y / 2 && area < bestArea) { best = c.gameObject; bestArea = area; }
        }
        return best;
    }

    // Press at a screen point, hold, release; a UI element under it (joystick, mobile button) gets
    // down, drag every held frame, and up, and the pointer counts as over UI meanwhile. With `to`,
    // the pointer moves there right after the press and is held there.
    static void PointerPress(Vector2 pos, float seconds, Vector2? to)
    {
        GameObject target = UiAt(pos);
        bool wasOverUi = Host.PointerOverUI;
        PointerEventData e = Event(pos);
        InputHost.PointerDown(pos);
        if (target != null)
        {
            Host.PointerOverUI = true;
            foreach (var h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        }
        if (to.HasValue) { e.position = to.Value; InputHost.PointerMove(to.Value); }
        Hold(seconds, () =>
        {
            if (target == null) return;
            foreach (var h in target.GetComponents<IDragHandler>()) h.OnDrag(e);
        });
        InputHost.PointerUp();
        if (target != null)
        {
            foreach (var h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
            Host.PointerOverUI = wasOverUi;
        }
        Host.Frame(Dt);
    }

    static void Drag(string from, string to, TextWriter output)
    {
        GameObject a = Named(from, output), b = Named(to, output);
        if (a == null || b == null) return;
        PointerEventData e = Event(Centre(a));
        foreach (var h in a.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(e);
        e.position = Centre(b);
        foreach (var h in a.GetComponents<IDragHandler>()) h.OnDrag(e);
        foreach (var h in b.GetComponents<IDropHandler>()) h.OnDrop(e);
        foreach (var h in a.GetComponents<IEndDragHandler>()) h.OnEndDrag(e);
        Host.Frame(Dt);
    }

    static void SetSlider(string name, float v, TextWriter output)
    {
        GameObject go = Named(name, output);
        if (go == null) return;
        Slider s = go.GetComponent<Slider>();
        if (s == null) { output.WriteLine($"error: '{name}' is not a slider"); return; }
        s.value = v;
        Host.Frame(Dt);
    }

    // Prints what is on screen: non-empty texts, slot icons and fill bars.
    static void Show(TextWriter output)
    {
        AudioSource bgm = AudioManager.Instance != null ? AudioManager.Instance.bgmSource : null;
        string music = bgm != null && bgm.isPlaying && bgm.clip != null ? $"{bgm.clip.name} at {bgm.volume:F2}" : "none";
        output.WriteLine($"-- time {Time.time:F2}s, timeScale {Time.timeScale}, music {music}");
        foreach (TextMeshProUGUI t in UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text))
                output.WriteLine($"{Label(t.transform)}: {t.text.Replace("\n", " / ")}");
        foreach (Slider sl in UnityEngine.Object.FindObjectsByType<Slider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (sl.gameObject.activeInHierarchy) output.WriteLine($"{sl.name} = {sl.value.ToString("F2", CultureInfo.InvariantCulture)}");
        foreach (Image img in UnityEngine.Object.FindObjectsByType<Image>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (!img.enabled || !img.gameObject.activeInHierarchy) continue;
            else if (img.name == "Icon" && img.sprite != null && img.color.a > 0f) // a slot's item
                output.WriteLine($"{img.transform.parent.name}: [{img.sprite.name}]");
            else if (img.name.StartsWith("BathZone")) // a bathhouse target, in slider units on its 600-wide bar
                output.WriteLine($"{img.name} at {(img.rectTransform.anchoredPosition.x / 600f + 0.5f).ToString("F2", CultureInfo.InvariantCulture)}{(img.color.a < 1f ? "" : " (hit)")}");
            else if (img.GetComponent<ScreenDamage>() is ScreenDamage sd) // a vitals overlay and its pulse sound
                output.WriteLine($"{img.name} alpha {img.color.a.ToString("F2", CultureInfo.InvariantCulture)}{(sd.pulseSound != null && sd.pulseSound.isPlaying ? $", {sd.pulseSound.clip.name} playing" : "")}");
            else if (img.fillAmount < 1f || Ui.Bars.Contains(img))
            {
                int n = Mathf.RoundToInt(Mathf.Clamp01(img.fillAmount) * 10);
                output.WriteLine($"{img.name} [{new string('#', n)}{new string('.', 10 - n)}] {img.fillAmount.ToString("F2", CultureInfo.InvariantCulture)}");
            }
    }

    // A button's label is named "Text": show it under its button's name.
    static string Label(Transform t) => t.name == "Text" && t.parent != null ? t.parent.name : t.name;
}
