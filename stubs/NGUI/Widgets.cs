// Stand-in for NGUI 2: widgets as plain state (no drawing), the tweens and springs that finish after their time,
// UIButtonMessage, and UICamera's click dispatch (OnPress(true), OnPress(false), OnClick to the clicked object).
using System;
using UnityEngine;


public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;
    public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName = "";
}

public class UISlicedSprite : UISprite { }

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
    public Vector4 clipRange;
    /// <summary>
    /// Does nothing in this stub. NGUI's panel rebuilds its draw calls here.
    /// </summary>
    public void Refresh() { }
}

/// <summary>A progress bar: sliderValue from 0 to 1.</summary>
public class UISlider : MonoBehaviour
{
    public float sliderValue = 1;
    /// <summary>
    /// Only stored. This stub never moves the slider or sends functionName to eventReceiver, which
    /// NGUI's slider does when its value changes.
    /// </summary>
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
}

public class UIScrollBar : MonoBehaviour
{
    public float scrollValue;
}

/// <summary>Toggled by a click; sends functionName(isChecked) to its eventReceiver when the state changes.</summary>
public class UICheckbox : MonoBehaviour
{
    public static UICheckbox current;
    public bool startsChecked = true;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";
    bool _checked, _initialized;

    void Start() { if (!_initialized) { _initialized = true; _checked = startsChecked; } }
    void OnClick() { isChecked = !isChecked; }

    public bool isChecked
    {
        get { return _initialized ? _checked : startsChecked; }
        set
        {
            bool was = isChecked;
            _initialized = true;
            _checked = value;
            if (was == value || eventReceiver == null || string.IsNullOrEmpty(functionName)) return;
            current = this;
            eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
            current = null;
        }
    }
}

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
}

public class UIButtonSound : MonoBehaviour
{
    public AudioClip audioClip;
    public float volume = 1, pitch = 1;
    /// <summary>
    /// Only logs the clip name. NGUI plays the clip at the given volume and pitch.
    /// </summary>
    void OnClick() { if (enabled && audioClip != null) Debug.Log("UIButtonSound " + audioClip.name); }
}

/// <summary>Sends functionName to target (itself when none) on click.</summary>
public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }
    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;

    /// <summary>
    /// Only the OnClick, OnPress and OnRelease triggers ever send in this stub. OnMouseOver,
    /// OnMouseOut and OnDoubleClick never fire, while NGUI handles hover and double-click too.
    /// </summary>
    void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }
    void OnPress(bool pressed)
    {
        if (enabled && ((pressed && trigger == Trigger.OnPress) || (!pressed && trigger == Trigger.OnRelease))) Send();
    }
    void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        GameObject t = target != null ? target : gameObject;
        if (includeChildren) t.BroadcastMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        else t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>NGUI's camera: the host clicks an object through it.</summary>
public class UICamera : MonoBehaviour
{
    public static GameObject lastHit;
    public static void Click(GameObject go)
    {
        lastHit = go;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Plays forward or in reverse over its duration, then sends callWhenFinished to its eventReceiver.</summary>
public class UITweener : MonoBehaviour
{
    public float duration = 0.3f;
    public GameObject eventReceiver;
    public string callWhenFinished;
    public Action<UITweener> onFinished;
    float _factor;
    AnimationOrTween.Direction _direction = AnimationOrTween.Direction.Forward;

    public AnimationOrTween.Direction direction { get { return _direction; } }

    public void Play(bool forward)
    {
        _direction = forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
        enabled = true;
    }
    public void Toggle() { Play(_direction != AnimationOrTween.Direction.Forward); }
    public void Reset() { _factor = _direction == AnimationOrTween.Direction.Forward ? 0 : 1; }

    void Update()
    {
        float step = duration > 0 ? Time.deltaTime / duration : 1;
        _factor = Mathf.Clamp01(_factor + (_direction == AnimationOrTween.Direction.Forward ? step : -step));
        Sample(_factor);
        if ((_direction == AnimationOrTween.Direction.Forward && _factor >= 1) || (_direction == AnimationOrTween.Direction.Reverse && _factor <= 0))
        {
            enabled = false;
            if (onFinished != null) onFinished(this);
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
        }
    }
    /// <summary>
    /// Does nothing in this base, so a tween changes its object only through an override.
    /// </summary>
    protected virtual void Sample(float factor) { }
}



/// <summary>Moves its object towards target with a spring; stops there.</summary>
public class SpringPosition : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10;
    public bool worldSpace;
    public Action onFinished;

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>() ?? go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 now = worldSpace ? transform.position : transform.localPosition;
        Vector3 next = Vector3.Lerp(now, target, Mathf.Clamp01(strength * Time.deltaTime));
        if ((next - target).magnitude < 0.01f) { next = target; enabled = false; }
        if (worldSpace) transform.position = next; else transform.localPosition = next;
        if (!enabled && onFinished != null) onFinished();
    }
}

public class UIDraggablePanel : MonoBehaviour
{
    public UIScrollBar verticalScrollBar;
    public Vector3 scale = Vector3.up;
    public UIPanel panel { get { return GetComponent<UIPanel>(); } }
    /// <summary>
    /// A fixed unit box at the object's position. RestrictWithinBounds never moves anything and
    /// always returns false, whereas NGUI measures the panel's contents and springs them back
    /// inside the clip area.
    /// </summary>
    public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
    public bool RestrictWithinBounds(bool instant) { return false; }
}

public class UIDragPanelContents : MonoBehaviour
{
}

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
    public enum Trigger { OnClick, OnHover, OnPress, OnHoverTrue, OnHoverFalse, OnPressTrue, OnPressFalse, OnActivate, OnActivateTrue, OnActivateFalse }
}
