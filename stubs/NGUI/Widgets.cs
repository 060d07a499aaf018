// Stand-in for NGUI (the UI package): widgets, panel, root, camera, input, sliders, popup list, button message, toggle.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;

    /// <summary>
    /// This stub stores any width or height, zero or negative included, where NGUI's UIWidget
    /// raises a smaller value to its minimum size and marks the widget changed.
    /// </summary>
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public override float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

    public void SetDimensions(int w, int h)
    {
        mWidth = w;
        mHeight = h;
    }
}

public class UILabel : UIWidget
{
    [SerializeField] protected string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIDrawCall
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
}

public class UIPanel : UIRect
{
    [SerializeField] protected float mAlpha = 1f;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    public Vector2 clipSoftness = new Vector2(4f, 4f);
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 400f);
    public Vector2 clipOffset;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

    /// <summary>The clip rectangle in the panel's local space: x, y centre (with the scroll offset), z, w size.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (clipping == UIDrawCall.Clipping.None)
                return new Vector4(0f, 0f, Screen.width, Screen.height);
            return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
        }
    }
}

public class UIRoot : MonoBehaviour
{
    /// <summary>The fixed height in UI units that the screen height maps to.</summary>
    public int manualHeight = 1920;

    /// <summary>
    /// This stub always scales by manualHeight over the screen height, e.g. 1920 over a 1080-pixel
    /// screen gives about 1.78; NGUI's UIRoot also depends on its scaling style and height limits.
    /// </summary>
    public float pixelSizeAdjustment { get { return manualHeight > 0 && Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; } }

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = go != null ? go.GetComponentInParent<UIRoot>() : null;
        return root != null ? root.pixelSizeAdjustment : 1f;
    }
}

public class UICamera : MonoBehaviour
{
    static readonly List<UICamera> list = new List<UICamera>();
    Camera mCam;

    public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera c in list)
                if (c != null && c.cachedCamera != null)
                    return c.cachedCamera;
            return null;
        }
    }

    protected virtual void OnEnable() { list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }
}

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    /// <summary>
    /// This stub reacts only to clicks and sends to the target alone; NGUI's UIButtonMessage can be
    /// set to other triggers and to include the target's children.
    /// </summary>
    protected virtual void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
            return;
        GameObject go = target != null ? target : gameObject;
        go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }

    public UILabel label;
    public InputType inputType = InputType.Standard;
    [SerializeField] protected string mValue = "";
    string mDefaultText;
    bool mInit;

    /// <summary>The typed text; setting it shows it on the label (masked for Password, the label's first text when empty).</summary>
    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            UpdateLabel();
        }
    }

    protected virtual void Start()
    {
        if (mValue.Length > 0)
            UpdateLabel();
    }

    void UpdateLabel()
    {
        if (label == null)
            return;
        if (!mInit)
        {
            mInit = true;
            mDefaultText = label.text;
        }
        if (mValue.Length == 0)
            label.text = mDefaultText;
        else
            label.text = inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
    }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    public float value { get { return mValue; } set { Set(value, true); } }

    /// <summary>Sets the value (0..1); onChange runs when it changed and notify is set.</summary>
    public void Set(float val, bool notify)
    {
        val = Mathf.Clamp01(val);
        if (mValue == val)
            return;
        mValue = val;
        if (notify)
            EventDelegate.Execute(onChange);
    }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
    public float barSize = 1f;
}

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public bool isLocalized;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    /// <summary>The project's own addition: where the opened list is placed relative to the button.</summary>
    public Vector3 m_offset;
    [SerializeField] protected string mSelectedItem;

    /// <summary>The selected item; a change sets current and runs onChange.</summary>
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value)
                return;
            mSelectedItem = value;
            UIPopupList old = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = old;
        }
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }
}

/// <summary>A toggle: a click chooses it (in a group, only one is chosen); its active sprite shows while chosen.</summary>
public class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> list = new List<UIToggle>();

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    bool mIsActive = true;

    public bool value { get { return mIsActive; } set { Set(value); } }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }
    void Start() { Set(startsActive); }

    void OnClick()
    {
        if (enabled)
            value = group == 0 ? !value : true;
    }

    void Set(bool state)
    {
        if (state && group != 0)
            foreach (UIToggle t in list.ToArray())
                if (t != this && t.group == group)
                    t.Set(false);
        mIsActive = state;
        if (activeSprite != null)
            activeSprite.alpha = state ? 1f : 0f;
    }
}
