using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using NorriRo;

/// <summary>
/// The host's command interpreter, one command a line. `wait SECONDS` steps frames of 1/60 s;
/// `key NAME`, `touch X Y`, `drag X Y` and `lift` each step one frame; `hold`, `release`, `axis`
/// and `click` change input or press a UI button without stepping; `screen` prints what a player
/// sees; `quit` calls OnApplicationQuit.
/// </summary>
public class Shell
{
    public const float FrameTime = 1f / 60f;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    readonly TextWriter output;
    Vector2 fingerPos;
    bool fingerDown, stickPressed;

    public bool HasQuit { get; private set; }

    public Shell(TextWriter output) { this.output = output; }

    public void Execute(string line)
    {
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        try
        {
            switch (w[0])
            {
                case "wait": Frames((int)Math.Round(float.Parse(w[1], Inv) * 60)); break;
                case "key": Press(w[1], true); Frames(1); Press(w[1], false); break;
                case "hold": Press(w[1], true); break;
                case "release": Press(w[1], false); break;
                case "axis":
                    EngineHost.SetAxis("Horizontal", float.Parse(w[1], Inv));
                    EngineHost.SetAxis("Vertical", float.Parse(w[2], Inv));
                    break;
                case "touch": Finger(TouchPhase.Began, new Vector2(float.Parse(w[1], Inv), float.Parse(w[2], Inv))); break;
                case "drag": Finger(TouchPhase.Moved, new Vector2(float.Parse(w[1], Inv), float.Parse(w[2], Inv))); break;
                case "lift": Finger(TouchPhase.Ended, fingerPos); break;
                case "click": Click(w[1], w.Length > 2 ? w[2] : null); break;
                case "screen": output.Write(Screen()); break;
                case "quit": EngineHost.Quit(); HasQuit = true; break;
                default: output.WriteLine("unknown command: " + w[0]); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            output.WriteLine("bad arguments: " + line.Trim());
        }
    }

    /// <summary>Steps n frames; a touch that stays down is Stationary after its first frame.</summary>
    public void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            try { EngineHost.Step(FrameTime); }
            catch (Exception e) { Error(e); }
            if (fingerDown) EngineHost.SetTouches(new Touch { fingerId = 0, position = fingerPos, phase = TouchPhase.Stationary });
            else EngineHost.SetTouches();
        }
    }

    static void Press(string name, bool held)
    {
        if (Enum.TryParse(name, out KeyCode key) && !char.IsDigit(name[0])) EngineHost.SetKey(key, held);
        else EngineHost.SetButton(name, held);
    }

    /// <summary>One finger for one frame; the HUD stick gets it as pointer events while it is shown.</summary>
    void Finger(TouchPhase phase, Vector2 pos)
    {
        fingerPos = pos;
        fingerDown = phase != TouchPhase.Ended;
        EngineHost.SetTouches(new Touch { fingerId = 0, position = pos, phase = phase });
        AnologStickScript stick = Live().Select(g => g.GetComponent<AnologStickScript>()).FirstOrDefault(s => s != null);
        PointerEventData data = new PointerEventData(EventSystem.current) { position = pos };
        EngineHost.RunStarts();
        try
        {
            if (phase == TouchPhase.Began && stick != null && stick.gameObject.activeInHierarchy)
            {
                stickPressed = true;
                stick.OnPointerDown(data);
            }
            else if (stickPressed && stick != null)
            {
                if (phase == TouchPhase.Moved) stick.OnDrag(data);
                else { stickPressed = false; stick.OnPointerUp(data); }
            }
        }
        catch (Exception e) { Error(e); }
        Frames(1);
    }

    /// <summary>A UI button: the public method on the scene's live component of that type, preferring an active one.</summary>
    void Click(string target, string arg)
    {
        int dot = target.LastIndexOf('.');
        string type = dot < 0 ? target : target.Substring(0, dot), name = target.Substring(dot + 1);
        MonoBehaviour c = Live().SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(m => m.GetType().Name == type)
            .OrderBy(m => Rank(m.gameObject)).FirstOrDefault();
        MethodInfo method = c?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (arg == null ? 0 : 1));
        if (c == null) { output.WriteLine("no component " + type); return; }
        if (method == null || dot < 0) { output.WriteLine("no method " + target + (arg == null ? "()" : "(ARG)")); return; }
        Type pt = arg == null ? null : method.GetParameters()[0].ParameterType;
        object[] args = arg == null ? new object[0] : new[] { Arg(pt, arg) };
        if (args.Length > 0 && args[0] == null) { output.WriteLine("no object " + arg + (pt == typeof(GameObject) ? "" : " with " + pt.Name)); return; }
        try { method.Invoke(c, args); }
        catch (TargetInvocationException e) { Error(e.InnerException); }
    }

    /// <summary>A script's exception is printed and play goes on, as the engine logs it and goes on.</summary>
    void Error(Exception e) { output.WriteLine("error: " + e.GetType().Name + ": " + e.Message); }

    static object Arg(Type t, string s)
    {
        if (t == typeof(int)) return int.Parse(s, Inv);
        if (t == typeof(float)) return float.Parse(s, Inv);
        if (t == typeof(bool)) return bool.Parse(s);
        if (t == typeof(string)) return s;
        GameObject go = Live().Where(g => g.name == s).OrderBy(Rank).FirstOrDefault();
        return go == null || t == typeof(GameObject) ? go : (object)go.GetComponent(t);
    }

    static IEnumerable<GameObject> Live() { return EngineHost.AllObjects(); }

    /// <summary>Which of several matches a click takes: an active object, else one the scene built, else any.</summary>
    static int Rank(GameObject g) { return g.activeInHierarchy ? 0 : GameScene.Built.Contains(g) ? 1 : 2; }

    /// <summary>A component on the object with that tag, active or not.</summary>
    static T Tagged<T>(string tag) where T : Component
    {
        return Live().Where(g => g.CompareTag(tag)).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    /// <summary>What `screen` lists around the ship: enemies, enemy bullets, orbs and launchers.</summary>
    static readonly Type[] Seen = { typeof(EnemyBase), typeof(EnemyBullet), typeof(ExpOrb), typeof(MoneyOrb), typeof(ParryEnergyOrb), typeof(LauncherScript) };
    /// <summary>About what the gameplay camera shows around the ship, in world units.</summary>
    const float NearRange = 40;

    /// <summary>The game state, the active panels, every active text, the player's HUD numbers, the ship and what is near it, nearest
    /// first, and the ability HUD's gauge fills and selected tier.</summary>
    public string Screen()
    {
        StringBuilder sb = new StringBuilder();
        GameManager gm = Tagged<GameManager>("GameManager");
        UIManager ui = Tagged<UIManager>("GameManager");
        PlayerBase p = Tagged<PlayerBase>("Player");
        sb.AppendLine("state " + (gm == null ? "-" : gm.currentGameState.ToString()) + "  timeScale " + Time.timeScale.ToString("0.###", Inv));

        List<GameObject> shown = new List<GameObject>();
        List<string> panels = new List<string>();
        if (ui != null)
        {
            foreach (FieldInfo f in typeof(UIManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(ui) is GameObject g && g.activeInHierarchy && !shown.Contains(g)) { shown.Add(g); panels.Add(f.Name); }
            Transform canvas = Live().First(g => g.GetComponent<Canvas>() != null).transform;
            for (int i = 0; i < canvas.childCount; i++)
                if (canvas.GetChild(i).gameObject.activeInHierarchy && !shown.Contains(canvas.GetChild(i).gameObject)) panels.Add(canvas.GetChild(i).name);
        }
        sb.AppendLine("panels: " + string.Join(" ", panels));

        foreach (GameObject g in Live().Where(g => g.activeInHierarchy))
        {
            string text = g.GetComponent<TextMeshProUGUI>()?.text ?? g.GetComponent<Text>()?.text;
            if (text != null) sb.AppendLine("  " + g.name + ": " + text.Replace("\n", "\\n"));
        }
        if (p != null)
        {
            sb.AppendLine("player: health " + p.health + "  score " + p.score + "  currency " + p.currency + "  level " + p.playerLvl
                + "  exp " + (int)p.currentExp + "/" + (int)p.maxExp + "  parry " + (int)p.parryPowerGuage);
            Vector3 at = p.transform.position;
            sb.AppendLine("ship: x " + at.x.ToString("0.0", Inv) + "  z " + at.z.ToString("0.0", Inv) + "  heading " + p.transform.rotation.eulerAngles.y.ToString("0", Inv)
                + "  barrier " + (p.parryBarrier.activeInHierarchy ? "up" : "down"));
            foreach (var (g, d) in Live().Where(g => g.activeInHierarchy && Seen.Any(t => g.GetComponent(t) != null))
                .Select(g => (g, d: g.transform.position - at)).Where(x => x.d.magnitude < NearRange).OrderBy(x => x.d.magnitude).Take(8))
                sb.AppendLine("  " + g.name + " at " + d.x.ToString("+0.0;-0.0", Inv) + " " + d.z.ToString("+0.0;-0.0", Inv));
        }
        AbilityUIManager hud = gm == null ? null : gm.GetComponent<AbilityUIManager>();
        if (hud != null && ui.abilityUI.activeInHierarchy)
        {
            Image[] tiers = { hud.lowTeirImageBackground, hud.midTeirImageBackground, hud.highTeirImageBackground };
            string[] names = { "low", "mid", "high" };
            int selected = Array.FindIndex(tiers, t => t.color.r > 0.5f);
            sb.AppendLine("abilities: " + string.Join("  ", names.Select((n, i) => n + " " + tiers[i].fillAmount.ToString("0.00", Inv)))
                + "  selected " + (selected < 0 ? "-" : names[selected]));
        }
        return sb.ToString();
    }
}
