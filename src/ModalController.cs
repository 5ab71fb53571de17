/*
 * Controls a modal window: a short fade-and-pop animation when it is shown, and a single switch
 * that enables or disables its child buttons and colliders. Sub-controllers registered with
 * AddComponent take over their own children. Activate and Deactivate toggle the modal's remaining
 * elements and then forward the call to each sub-controller. Deactivate can also show the shared
 * loading animation, which Activate hides again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ModalController : MonoBehaviour
{
    /// <summary>
    /// Duration of the show animation in seconds; Update also uses it as the amplitude of the scale
    /// pop.
    /// </summary>
    private const float SHOW_TIME = 0.2f;

    public Transform signHook;

    /// <summary>
    /// Collected including inactive children, so every panel fades in together.
    /// </summary>
    UIPanel[] panels;

    ArrayList alColliders;
    ArrayList alButtons;
    ArrayList alSub;
    
    /// <summary>
    /// True after Awake, then whatever SetState last applied; exposed through isActive and used to
    /// sync newly added sub-controllers.
    /// </summary>
    bool currentState;
    float showTimer;
    float hideTimer;

    public bool isActive
    {
        get
        {
            return currentState;
        }
    }

    void Awake()
    {
        currentState = true;
        alSub = new ArrayList();
        RefreshComponents();
        panels = GetComponentsInChildren<UIPanel>(true);
    }

    /// <summary>
    /// Rebuilds both lists from scratch and finds only active children, so it must run again after
    /// the hierarchy changes; if it runs later, it also picks back up the children that
    /// AddComponent handed to sub-controllers.
    /// </summary>
    public void RefreshComponents()
    {
        alButtons = new ArrayList();
        alColliders = new ArrayList();

        BoxCollider[] bcs = GetComponentsInChildren<BoxCollider>();
        UIButton[] btns = GetComponentsInChildren<UIButton>();

        foreach (BoxCollider bc in bcs)
            alColliders.Add(bc);

        foreach (UIButton b in btns)
            alButtons.Add(b);
    }

    public void Hide()
    {
        showTimer = 0;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (showTimer > 0)
        {
            showTimer = Mathf.Max(0, showTimer - Time.deltaTime);

            // A zero scale is left alone, so an object shrunk to nothing is not popped back.
            if (transform.localScale.x > 0.0001f)
            {
                if (panels != null)
                    foreach (UIPanel p in panels)
                        p.alpha = Mathf.Pow(1 - (showTimer / SHOW_TIME), 2);
                // The angle runs from PI/2 to 1.1 PI over SHOW_TIME, and scale is 0.8 + 0.2 × (1 −
                // |sin|) / (1 − |sin 1.1 PI|). That gives 0.8 at the start, about 1.09 when the
                // angle passes PI after about 0.167 s, and exactly 1.0 at the end. Alpha follows
                // (1 − showTimer / SHOW_TIME)², rising from 0 to 1.
                float interpolation = Mathf.PI / 2f + (Mathf.PI + Mathf.PI / 10f - Mathf.PI / 2f) /
                    SHOW_TIME * (SHOW_TIME - showTimer);
                float scale = 0.8f + (SHOW_TIME * ((1 - Mathf.Abs(Mathf.Sin(interpolation))) / (1 - Mathf.Abs(Mathf.Sin(Mathf.PI + Mathf.PI / 10f)))));
                transform.localScale = Vector3.one * scale;
            }
        }
    }

    public void Show()
    {
        // Restarting the timer makes Update replay the fade and pop from the beginning.
        showTimer = SHOW_TIME;
        gameObject.SetActive(true);
    }

    public void Activate()
    {
        if (LoadAnim.GetInstance() != null)
            LoadAnim.GetInstance().Hide();

        SetState(true);

        IModalSubController subController;
        foreach (object o in alSub)
        {
            subController = o as IModalSubController;
            if (subController != null)
                subController.Activate();
        }
    }

    /// <summary>
    /// Null sub-controller entries are removed during the walk, and the index advances only past
    /// entries that are kept.
    /// </summary>
    public void Deactivate(bool showLoadingAnim)
    {
        if (showLoadingAnim)
        {
            LoadAnim la = LoadAnim.GetInstance();
            if (la != null)
                la.Show();
        }

        SetState(false);
        int i = 0;
        while (i < alSub.Count)
        {
            IModalSubController subController = (IModalSubController)alSub[i];

            if (subController != null)
            {
                subController.Deactivate();
                ++i;
            }
            else
                alSub.RemoveAt(i);
        }
    }

    public void Deactivate()
    {
        Deactivate(true);
    }

    void SetState(bool b)
    {
        int i = 0;
        while (i < alButtons.Count)
        {
            UIButton ib = (UIButton)alButtons[i];

            if (ib != null)
            {
                ColorButton cb = ib.GetComponent<ColorButton>();
                if (cb != null)
                {
                    cb.SetEnabled(b);
                }
                else
                {
                    ib.isEnabled = b;
                }
                ++i;
            }
            else
                alButtons.RemoveAt(i);
        }

        i = 0;
        while (i < alColliders.Count)
        {
            BoxCollider bc = (BoxCollider)alColliders[i];

            if (bc != null)
            {
                bc.enabled = b;
                ++i;
            }
            else
                alColliders.RemoveAt(i);
        }

        currentState = b;
    }

    /// <summary>
    /// The sub-controller's colliders and buttons are dropped from this modal's lists, so SetState
    /// no longer touches them and the sub-controller alone decides their state. The new
    /// sub-controller is immediately brought to the modal's current state.
    /// </summary>
    public void AddComponent(GameObject go)
    {
        IModalSubController subController = go.GetComponent(typeof(IModalSubController)) as IModalSubController;

        BoxCollider[] bcs = go.GetComponentsInChildren<BoxCollider>();
        UIButton[] btns = go.GetComponentsInChildren<UIButton>();

        foreach (BoxCollider bc in bcs)
            if (alColliders.IndexOf(bc) != -1)
                alColliders.Remove(bc);

        foreach (UIButton b in btns)
            if (alButtons.IndexOf(b) != -1)
                alButtons.Remove(b);

        if (currentState)
            subController.Activate();
        else
            subController.Deactivate();

        alSub.Add(subController);
    }

    public void RemoveComponent(GameObject go)
    {
        // Only unregisters the sub-controller; its colliders and buttons are not put back into the
        // modal's lists.
        alSub.Remove(go.GetComponent(typeof(IModalSubController)) as IModalSubController);
    }
}
