// Stand-in of the iTween plug-in, for running the game's scripts without Unity.
// A tween applies its end value at once and runs onstart and onupdate then; after its delay and
// time of simulated seconds it runs oncomplete, so flows that wait for a tween go on.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class iTween
{
    public enum EaseType { linear, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutExpo, easeInOutBounce }

    public enum LoopType { loop, pingPong }

    static GameObject _cameraFade;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    /// <summary>Tweens still waiting to complete on the object; a type matches the start of the method name ("move", "moveto").</summary>
    public static int Count(GameObject target) { return Count(target, ""); }
    public static int Count(GameObject target, string type) { return PlayerLoop.timers.Count(t => Matches(t, target, type)); }

    /// <summary>Stopped tweens do not complete.</summary>
    public static void Stop(GameObject target) { Stop(target, ""); }
    public static void Stop(GameObject target, string type) { PlayerLoop.timers.RemoveAll(t => Matches(t, target, type)); }

    static bool Matches(PlayerLoop.Timer t, GameObject target, string type)
    {
        return t.owner == target && t.tag.StartsWith("iTween/" + type.ToLowerInvariant(), StringComparison.Ordinal);
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        bool local = args["islocal"] is bool b && b;
        Vector3 end = local ? t.localPosition : t.position;
        if (args["position"] is Transform to) end = to.position;
        else if (args["position"] != null) end = Vec(args["position"]);
        else if (args["path"] is Vector3[] path && path.Length > 0) end = path[path.Length - 1];
        end = Components(args, end);
        if (local) t.localPosition = end; else t.position = end;
        Run(target, args, "moveto", null);
    }

    public static void MoveAdd(GameObject target, Hashtable args)
    {
        target.transform.position += args["amount"] != null ? Vec(args["amount"]) : Components(args, Vector3.zero);
        Run(target, args, "moveadd", null);
    }

    public static void MoveUpdate(GameObject target, Hashtable args) { MoveTo(target, args); }
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        t.localScale = Components(args, args["scale"] is Transform to ? to.localScale : args["scale"] != null ? Vec(args["scale"]) : t.localScale);
        Run(target, args, "scaleto", null);
    }

    // Tweens from a value or shaking around the current one end where the object already is.
    public static void MoveFrom(GameObject target, Hashtable args) { Run(target, args, "movefrom", null); }
    public static void ScaleFrom(GameObject target, Hashtable args) { Run(target, args, "scalefrom", null); }
    public static void ShakePosition(GameObject target, Hashtable args) { Run(target, args, "shakeposition", null); }
    public static void PunchPosition(GameObject target, Hashtable args) { Run(target, args, "punchposition", null); }
    public static void PunchRotation(GameObject target, Hashtable args) { Run(target, args, "punchrotation", null); }
    public static void PunchScale(GameObject target, Hashtable args) { Run(target, args, "punchscale", null); }
    public static void FadeFrom(GameObject target, Hashtable args) { Run(target, args, "fadefrom", null); }
    public static void ColorFrom(GameObject target, Hashtable args) { Run(target, args, "colorfrom", null); }

    // Rotation is not simulated and nothing is heard: only the callbacks run.
    public static void RotateTo(GameObject target, Hashtable args) { Run(target, args, "rotateto", null); }
    public static void RotateFrom(GameObject target, Hashtable args) { Run(target, args, "rotatefrom", null); }
    public static void LookUpdate(GameObject target, Hashtable args) { Run(target, args, "lookupdate", null); }
    public static void Stab(GameObject target, Hashtable args) { Run(target, args, "stab", null); }

    public static void FadeTo(GameObject target, Hashtable args)
    {
        float alpha = Convert.ToSingle(args["alpha"] ?? args["amount"] ?? 0f);
        foreach (var g in Graphics(target, args)) { Color c = g.color; c.a = alpha; g.color = c; }
        Run(target, args, "fadeto", null);
    }

    public static void ColorTo(GameObject target, Hashtable args)
    {
        foreach (var g in Graphics(target, args))
        {
            Color c = args["color"] is Color to ? to : g.color;
            if (args["r"] != null) c.r = Convert.ToSingle(args["r"]);
            if (args["g"] != null) c.g = Convert.ToSingle(args["g"]);
            if (args["b"] != null) c.b = Convert.ToSingle(args["b"]);
            if (args["a"] != null) c.a = Convert.ToSingle(args["a"]);
            g.color = c;
        }
        Run(target, args, "colorto", null);
    }

    /// <summary>onupdate gets the "to" value.</summary>
    public static void ValueTo(GameObject target, Hashtable args) { Run(target, args, "valueto", args["to"]); }

    public static GameObject CameraFadeAdd()
    {
        if (_cameraFade == null) _cameraFade = new GameObject("iTween Camera Fade");
        return _cameraFade;
    }

    public static void CameraFadeTo(Hashtable args) { Run(CameraFadeAdd(), args, "camerafadeto", null); }
    public static void CameraFadeFrom(Hashtable args) { Run(CameraFadeAdd(), args, "camerafadefrom", null); }

    public static void PutOnPath(GameObject target, Transform[] path, float percent) { target.transform.position = PointOnPath(path, percent); }

    /// <summary>The point at that fraction of the path, each leg between two nodes taking an equal share.</summary>
    public static Vector3 PointOnPath(Transform[] path, float percent)
    {
        if (path.Length == 1) return path[0].position;
        float along = Mathf.Clamp(percent, 0, 1) * (path.Length - 1);
        int leg = Math.Min((int)along, path.Length - 2);
        return Vector3.Lerp(path[leg].position, path[leg + 1].position, along - leg);
    }

    static Vector3 Vec(object value) { return value is Vector2 v ? v : (Vector3)value; }

    static Vector3 Components(Hashtable args, Vector3 v)
    {
        if (args["x"] != null) v.x = Convert.ToSingle(args["x"]);
        if (args["y"] != null) v.y = Convert.ToSingle(args["y"]);
        if (args["z"] != null) v.z = Convert.ToSingle(args["z"]);
        return v;
    }

    static Graphic[] Graphics(GameObject target, Hashtable args)
    {
        bool children = !(args["includechildren"] is bool b) || b;
        return children ? target.transform.GetComponentsInChildren<Graphic>() : target.transform.GetComponentsInChildren<Graphic>().Where(g => g.gameObject == target).ToArray();
    }

    static void Run(GameObject target, Hashtable args, string method, object value)
    {
        // As in iTween, a new move, scale, rotate or colour tween replaces the one of its kind still
        // running on the object, which then never completes.
        foreach (string kind in new[] { "move", "scale", "rotate", "color" })
            if (method.StartsWith(kind, StringComparison.Ordinal)) Stop(target, kind);
        Callback(target, args, "onstart", value);
        Callback(target, args, "onupdate", value);
        float seconds = Convert.ToSingle(args["delay"] ?? 0f) + Convert.ToSingle(args["time"] ?? 1f);
        PlayerLoop.After(seconds, target, "iTween/" + method, () => Callback(target, args, "oncomplete", value));
    }

    /// <summary>A method name is sent to the callback's target object (or the tweened one); a delegate is called.</summary>
    static void Callback(GameObject target, Hashtable args, string kind, object value)
    {
        object callback = args[kind];
        object param = args[kind + "params"] ?? value;
        if (callback is string method) (args[kind + "target"] as GameObject ?? target).SendMessage(method, param);
        else if (callback is Delegate d)
        {
            ParameterInfo[] ps = d.Method.GetParameters();
            object arg = ps.Length == 0 || param == null || ps[0].ParameterType.IsInstanceOfType(param) ? param : Convert.ChangeType(param, ps[0].ParameterType);
            try { d.DynamicInvoke(ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }
}
