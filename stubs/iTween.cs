// Stand-in for the iTween tween plug-in, written from the game's calls to it: timed tweens
// (MoveFrom, ScaleTo, RotateTo, FadeTo) put an iTween component on the object while they run;
// the *Update calls move one step toward their target each call, arriving in about "time" seconds.
using System.Collections;
using UnityEngine;

/// <summary>
/// Timed tweens add an iTween component that counts Time.deltaTime, takes its start value on its
/// first Update past the delay (MoveFrom sets it at once), interpolates linearly and destroys
/// itself when progress reaches 1; the *Update calls keep no state and move the object a
/// frame-sized share of the remaining way.
/// </summary>
public class iTween : MonoBehaviour
{
    enum Kind { Move, Scale, Rotate, Fade }
    Kind kind;
    Vector3 from, to;
    float fromAlpha, toAlpha, duration, delay, elapsed;
    bool local, begun;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        // An odd trailing argument is silently dropped here, whereas iTween logs an error and
        // returns null.
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    static float Number(Hashtable args, string key, float fallback)
    {
        return args.Contains(key) ? System.Convert.ToSingle(args[key]) : fallback;
    }

    static iTween Add(GameObject target, Kind kind, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.duration = Number(args, "time", 1f);
        tween.delay = Number(args, "delay", 0f);
        tween.local = args.Contains("islocal") && (bool)args["islocal"];
        return tween;
    }

    public static void MoveFrom(GameObject target, Hashtable args)
    {
        iTween tween = Add(target, Kind.Move, args);
        tween.to = target.transform.position;
        tween.from = (Vector3)args["position"];
        target.transform.position = tween.from;
        tween.begun = true;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Add(target, Kind.Scale, args).to = (Vector3)args["scale"];
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Add(target, Kind.Rotate, args).to = (Vector3)args["rotation"];
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        Add(target, Kind.Fade, Hash("time", time)).toAlpha = alpha;
    }

    void Begin()
    {
        begun = true;
        switch (kind)
        {
            case Kind.Scale: from = transform.localScale; break;
            case Kind.Rotate: from = local ? transform.localEulerAngles : transform.eulerAngles; break;
            case Kind.Fade: fromAlpha = Alpha(); break;
        }
    }

    float Alpha()
    {
        Renderer r = GetComponent<Renderer>();
        return r ? r.material.GetColor("_Color").a : 0f;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (!begun) Begin();
        float t = duration <= 0 ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
        switch (kind)
        {
            case Kind.Move: transform.position = Vector3.Lerp(from, to, t); break;
            case Kind.Scale: transform.localScale = Vector3.Lerp(from, to, t); break;
            case Kind.Rotate:
                Quaternion q = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), t);
                if (local) transform.localRotation = q; else transform.rotation = q;
                break;
            case Kind.Fade:
                foreach (Renderer r in GetComponentsInChildren<Renderer>())
                {
                    Color c = r.material.GetColor("_Color");
                    c.a = Mathf.Lerp(fromAlpha, toAlpha, t);
                    r.material.SetColor("_Color", c);
                }
                break;
        }
        if (t >= 1f) Destroy(this);
    }

    /// <summary>The share of the way to go that one call covers: about 95% after "time" seconds of calls.</summary>
    static float StepShare(float time)
    {
        return time <= 0 ? 1f : 1f - Mathf.Pow(0.05f, Time.deltaTime / time);
    }

    public static void RotateUpdate(GameObject target, Hashtable args)
    {
        bool isLocal = args.Contains("islocal") && (bool)args["islocal"];
        Vector3 rotation = (Vector3)args["rotation"];
        float share = StepShare(Number(args, "time", 1f));
        Transform t = target.transform;
        if (isLocal) t.localRotation = Quaternion.Slerp(t.localRotation, Quaternion.Euler(rotation), share);
        else t.rotation = Quaternion.Slerp(t.rotation, Quaternion.Euler(rotation), share);
    }

    public static void RotateUpdate(GameObject target, Vector3 rotation, float time)
    {
        RotateUpdate(target, Hash("rotation", rotation, "time", time));
    }

    public static void MoveUpdate(GameObject target, Vector3 position, float time)
    {
        Transform t = target.transform;
        t.position = Vector3.Lerp(t.position, position, StepShare(time));
    }
}
