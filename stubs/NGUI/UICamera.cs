// Stand-in for the NGUI interface kit's UICamera: delivers hover, press, click and double-click to an object as NGUI messages, and keeps the hovered and selected objects.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    /// The most recent clicks closer together than this on the same object make a double click.
    const float DoubleClickTime = 0.25f;

    internal static readonly List<UICamera> list = new List<UICamera>();
    static Camera mCurrentCamera;
    static GameObject mHover;
    static GameObject mSelected;
    static GameObject mLastClicked;
    static float mLastClickTime = float.NegativeInfinity;

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    /// The camera of the last event; before any, the first interface camera.
    public static Camera currentCamera
    {
        get
        {
            if (mCurrentCamera != null) return mCurrentCamera;
            return list.Count > 0 ? list[0].cachedCamera : null;
        }
    }

    public static GameObject hoveredObject { get { return mHover; } }

    /// Selecting sends OnSelect(false) to the previous object and OnSelect(true) to the new one.
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    /// Sends a message to an active object's behaviours, as NGUI's UICamera.Notify does.
    static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    static bool TakesEvents(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        Collider c = go.GetComponent<Collider>();
        return c == null || c.enabled;
    }

    /// Moves the pointer onto an object (OnHover(true)), or off the hovered one with null (OnHover(false)).
    static void Hover(GameObject go)
    {
        if (go != null) mCurrentCamera = NGUITools.FindCameraForLayer(go.layer) ?? currentCamera;
        if (mHover == go) return;
        GameObject old = mHover;
        mHover = go;
        if (old != null) Notify(old, "OnHover", false);
        if (go != null) Notify(go, "OnHover", true);
    }

    /// For the host: clicks an object as a tap would: OnHover(true), OnPress(true), selection,
    /// OnPress(false), OnClick, OnDoubleClick for a second click soon after, and OnHover(false)
    /// as the finger leaves. Only an active
    /// object whose collider (if it has one) is enabled takes it; returns whether it was delivered.
    public static bool Click(GameObject go)
    {
        if (!TakesEvents(go)) return false;
        Hover(go);
        Notify(go, "OnPress", true);
        selectedObject = go;
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        float now = Time.unscaledTime;
        if (mLastClicked == go && now - mLastClickTime < DoubleClickTime)
        {
            Notify(go, "OnDoubleClick", null);
            mLastClicked = null;
        }
        else
        {
            mLastClicked = go;
            mLastClickTime = now;
        }
        Hover(null);
        return true;
    }

    /// For the host: holds (OnHover(true), OnPress(true), selection) or releases (OnPress(false),
    /// OnHover(false)) an object without a click. Delivered under the same conditions as Click; returns whether it was.
    public static bool Press(GameObject go, bool pressed)
    {
        if (!TakesEvents(go))
        {
            if (!pressed && go != null && mHover == go) Hover(null);
            return false;
        }
        if (pressed)
        {
            Hover(go);
            Notify(go, "OnPress", true);
            selectedObject = go;
        }
        else
        {
            Notify(go, "OnPress", false);
            Hover(null);
        }
        return true;
    }
}
