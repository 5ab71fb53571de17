/*
 * Shows the club ranked first on a pole with two flags. When that club changes, the pole loads or
 * reuses a UI copy whose camera renders the club name into the texture of the lowered flag. It
 * then lowers the raised flag and raises the other one, with sounds loaded at Start. flagIndexUp
 * alternates between 0 and 1, so flags and flagRenderers need two entries each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class FlagPole : MonoBehaviour
{
    [SerializeField]
    float flagHeight = 0.2f;

    [SerializeField]
    int scale = 50;

    [SerializeField]
    Transform topPosition;
    [SerializeField]
    Transform bottomPosition;

    [SerializeField]
    Transform[] flags;
    [SerializeField]
    Renderer[] flagRenderers;

    bool loadingUI;
    bool uiLoaded;
    RenderTexture[] renderTextures;

    UILabel label;
    Camera textureCamera;

    public int currentKingClubId;
    int nextKingClubId;
    int flagIndexUp;

    AudioClip acFlagUp;
    AudioClip acFlagDown;

    /// <summary>
    /// Shared by every pole: each newly built UI copy is placed 1000 units below the previous one,
    /// starting at -1000.
    /// </summary>
    static float uiOffsetY = -1000f;

    void Start () {
        StartCoroutine(LoadSounds());
    }

    IEnumerator LoadSounds ()
    {
        AssetBundleController abc = AssetBundleController.GetInstance();

        // load sounds (it's ok if they don't load)
        yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/fahne_hoch.wav", delegate(UnityEngine.Object obj) {
            acFlagUp = (AudioClip)obj;
        }));
        yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/fahne_runter.wav", delegate(UnityEngine.Object obj) {
            acFlagDown = (AudioClip)obj;
        }));
    }

    IEnumerator LoadUI ()
    {
        AssetBundleController abc = AssetBundleController.GetInstance();
        
        // A UI copy named after this pole is reused if it already exists; the prefab is
        // instantiated only when it does not.
        string uiName = this.gameObject.name + "_UI";
        GameObject go = GameObject.Find(uiName);
        if (go == null)
        {

            yield return StartCoroutine (abc.LoadAsset("UIBundleStart/Prefabs/KOTSFlag.prefab", delegate(UnityEngine.Object prefab) {
                Transform t = Util.FindTransform(Instantiate(prefab, new Vector3(0, uiOffsetY, 0), Quaternion.identity));
                uiOffsetY -= 1000;

                go = t.gameObject;
                go.name = uiName;
            }));
        }

        Transform ti = go.transform;

        label = ti.GetComponentInChildren<UILabel>();
        textureCamera = FindCamera(ti);

        renderTextures = new RenderTexture[2];
        for (int i = 0; i < 2; ++i)
        {
            // One 256×256 texture without a depth buffer per flag. Reading .material gives each
            // flag renderer its own material instance to hold its texture.
            RenderTexture renderTexture = new RenderTexture(256, 256, 0);
            renderTextures[i] = renderTexture;

            flagRenderers[i].material.mainTexture = renderTexture;
        }

        uiLoaded = true;
    }

    void OnDestroy ()
    {
        if (renderTextures != null)
        {
            for (int i = 0; i < renderTextures.Length; ++i)
            {
                if (renderTextures[i] != null) { renderTextures[i].Release(); Destroy(renderTextures[i]); }
            }
        }
    }

    static Camera FindCamera (Transform t)
    {
        Camera c;

        // check the direct children
        foreach (Transform child in t)
        {
            c = child.GetComponent<Camera>();
            if (c != null) return c;
        }

        return null;
    }

    void Update () {
        // generate random waves sometimes
        if (UnityEngine.Random.value < Time.deltaTime)
        {
            // The chance per frame equals the frame time, which gives about one wave a second on
            // average, for example about 1.7% per frame at 60 FPS.
            GameController.GetInstance().MakeWaveAt(transform.position);
        }
    }

    /// <summary>
    /// Returns true and starts a flag change only if the top club's id differs from the current
    /// one. An empty or null first entry counts as id 0, meaning no flag.
    /// </summary>
    public bool SetClubRanks(ClubRank[] ranks)
    {
        int oldKingClubId = currentKingClubId;
        string clubName;
        if (ranks.Length > 0 && ranks[0] != null && ranks[0].club != null)
        {
            currentKingClubId = ranks[0].club.id;
            clubName = ranks[0].club.name;
        }
        else
        {
            currentKingClubId = 0;
            clubName = null;
        }

        if (currentKingClubId == oldKingClubId) return false;

        StartCoroutine(UpdateFlag(clubName, oldKingClubId));
        return true;
    }


    IEnumerator UpdateFlag (string clubName, int oldKingClubId)
    {
        // lazily load UI in case flag doesn't need to be visible
        if (!uiLoaded)
        {
            // Only the first caller starts LoadUI; a change arriving during the load waits frame
            // by frame for uiLoaded.
            if (!loadingUI)
            {
                loadingUI = true;
                yield return StartCoroutine(LoadUI());
            }
            else
            {
                while (!uiLoaded)
                {
                    yield return null;
                }
            }
        }

        if (clubName != null)
        {
            label.text = clubName;
            // The name is rendered into the texture of the flag that is down, so the raised flag
            // keeps its picture until it is lowered.
            textureCamera.targetTexture = renderTextures[1 - flagIndexUp];
            NGUITools.FindInParents<UIPanel>(textureCamera.gameObject).Refresh();

            yield return new WaitForSeconds(1.0f);

            textureCamera.Render();

            yield return new WaitForEndOfFrame();
        }

        float delay = 0f;

        if (oldKingClubId != 0)
        {
            AnimateFlagDown();
            // If an old flag is being lowered, the new one starts rising 2 seconds later;
            // otherwise it rises at once.
            delay = .5f * 4;  // slowed
        }

        if (clubName != null)
        {
            StartCoroutine(AnimateFlagUp(delay));
        }
    }

    public void RenderComplete()
    {
    }

    void AnimateFlagDown ()
    {
        GameObject flagGO = flags[flagIndexUp].gameObject;
        TweenGameObjectLocalPosition.Begin(flagGO, topPosition.localPosition, bottomPosition.localPosition, .5f, 1.5f, false);
        TweenMaterialProperty.Begin(flagGO, flagRenderers[flagIndexUp], "_Alpha", 1.0f, 0.0f, .5f, 1.5f, false);
        GetComponent<AudioSource>().clip = acFlagDown;
        GetComponent<AudioSource>().Play();
    }

    IEnumerator AnimateFlagUp (float delay)
    {
        yield return new WaitForSeconds(delay);
        // The index flips only here, after the delay, so the freshly rendered flag is the one
        // raised. Lowering alone, with a null name, leaves the index unchanged.
        flagIndexUp = 1 - flagIndexUp;
        GameObject flagGO = flags[flagIndexUp].gameObject;
        TweenGameObjectLocalPosition.Begin(flagGO, bottomPosition.localPosition, topPosition.localPosition, .5f, 1.5f, false);
        TweenMaterialProperty.Begin(flagGO, flagRenderers[flagIndexUp], "_Alpha", 0.0f, 1.0f, .5f, 1.5f, false);
        flagGO.GetComponentInChildren<ParticleSystem>().Play();
        GetComponent<AudioSource>().clip = acFlagUp;
        GetComponent<AudioSource>().Play();
    }
}
