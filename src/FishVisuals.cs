/*
 * Drives a fish model's look. The Rarity setter puts one material on every child renderer and
 * caches those renderers, and the two fade coroutines then write an _Alpha value to them each
 * frame. Awake finds the swim, struggle and bend states of a child Animation, and Start plays swim
 * and fades the fish in. After that, callers steer the pose each frame with SetBendAmount, switch
 * to struggling, or hold a straight pose with SetStraight and return with RestoreAnimation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FishVisuals : MonoBehaviour
{
    public Transform mouthTransform;
    private Transform myTransform;
    /// <summary>
    /// Indexed by FishType.GetRarityIndex, so it needs an entry for every index that method can
    /// return.
    /// </summary>
    public Material[] rarityMaterials;
    private Animation myAnimation;
    private AnimationState swimAnimState;
    private AnimationState struggleAnimState;
    private AnimationState bendAnimState;
    private float saveAnimationTime;
    private Renderer[] allRenderers;

    public string Rarity
    {
        set
        {
            int rarityIndex = FishType.GetRarityIndex(value);
            SetMaterialInRenderers(myTransform, rarityMaterials[rarityIndex]);
        }
    }

    void SetMaterialInRenderers(Transform t, Material mat)
    {
        // Both fades write to the renderer array cached here, so Rarity has to be set before the
        // first faded frame.
        allRenderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer r in allRenderers)
        {
            // The sharedMaterials getter returns a copy of the array, so the slots are overwritten
            // and the array is assigned back; every slot of every renderer ends up with the same
            // material.
            Material[] sharedMaterials = r.sharedMaterials;
            for (int i = 0; i < sharedMaterials.Length; i++)
            {
                sharedMaterials[i] = mat;
            }
            r.sharedMaterials = sharedMaterials;
        }
    }

    void Awake()
    {
        myTransform = transform;

        myAnimation = GetComponentInChildren<Animation>();
        // Without a child Animation the states stay null. SetSwimAnimationSpeed and SetBendAmount
        // check for that, while the struggle, straight and restore methods expect at least the
        // swim state.
        if (myAnimation)
        {
            swimAnimState = myAnimation["swim"];
            struggleAnimState = myAnimation["struggle"];
            bendAnimState = myAnimation["bend"];
        }
    }

    void Start()
    {
        if (myAnimation && swimAnimState)
        {
            myAnimation.Play("swim");
            // Starting at a random point within the first second keeps fish spawned together from
            // swimming in step.
            swimAnimState.time = UnityEngine.Random.Range(0f, 1f);
        }

        StartCoroutine(FadeIn());
    }

    IEnumerator FadeIn()
    {
        MaterialPropertyBlock props = new MaterialPropertyBlock();

        float alpha = 0;
        do {
            yield return null;  // wait for next frame
            // Alpha rises by the frame time, so the fade lasts about one second (about 60 steps at
            // 60 FPS) and ends once alpha is clamped to 1.
            alpha = Mathf.Min(alpha + Time.deltaTime, 1);
            props.SetFloat("_Alpha", alpha);

            for (int i = 0;i < allRenderers.Length;i++)
            {
                allRenderers[i].SetPropertyBlock(props);
            }
        } while (alpha < 1);
    }

    // tells the fish to fade out and destroys the GameObject
    public void FadeOut()
    {
        StartCoroutine(FadeOutInternal());
    }

    IEnumerator FadeOutInternal()
    {
        MaterialPropertyBlock props = new MaterialPropertyBlock();

        float alpha = 1;
        do
        {
            yield return null;  // wait for next frame
            alpha = Mathf.Max(alpha - Time.deltaTime, 0);
            props.SetFloat("_Alpha", alpha);

            for (int i = 0;i < allRenderers.Length;i++)
            {
                allRenderers[i].SetPropertyBlock(props);
            }
        } while (alpha > 0);

        Destroy(gameObject);
    }

    public void SetSwimAnimationSpeed(float s)
    {
        if (swimAnimState != null)
        {
            swimAnimState.speed = s;
        }
    }

    public void SetBendAmount(Vector3 forward, Vector3 directionToTarget, float angleToTarget)
    {
        if (swimAnimState != null && bendAnimState != null)
        {
            bendAnimState.enabled = true;
            Vector3 cross = Vector3.Cross(forward, directionToTarget);
            // The vertical part of the cross product tells which side the target is on; the sign
            // is +1 when that part points down.
            float sign = Vector3.Dot(cross, Vector3.up) < 0 ? 1.0f : -1.0f;

            // The bend pose comes from the signed angle: 0 gives normalizedTime 0.4545, π/2 gives
            // 0.2045 and −π/2 gives 0.7045. The result is clamped to 0..1 and approached at four
            // times the frame time, and speed 0 freezes the clip at that pose.
            float signedAngle = sign * angleToTarget;

            // the min/max calls are because sometimes the angle is upside down and starts struggling instead of bending
            bendAnimState.normalizedTime = Mathf.Lerp(bendAnimState.normalizedTime, Mathf.Max(0.0f, Mathf.Min(1, 0.4545f - 0.5f * signedAngle / Mathf.PI)), Time.deltaTime * 4);
            bendAnimState.speed = 0f;

            // max is slightly less than struggle
            float blend = Mathf.Min(0.8f, Mathf.Max(0.1f, 0.7f * angleToTarget / Mathf.PI));
            // Blend is 0.7·angle/π clamped to 0.1..0.8, so an angle of π/2 gives 0.35 and leaves
            // swim at 0.65; the two weights always add up to 1.
            swimAnimState.weight = 1 - blend;
            bendAnimState.weight = blend;
        }
        else if (swimAnimState != null && struggleAnimState != null)
        {
            struggleAnimState.enabled = true;
            Vector3 cross = Vector3.Cross(forward, directionToTarget);
            float sign = Vector3.Dot(cross, Vector3.up) < 0 ? 1.0f : -1.0f;

            // In the struggle fallback, 0 maps to normalizedTime 0.2 and π/2 to 0.35, clamped to
            // 0..0.4. Its blend may fall to 0, so a target straight ahead gives pure swimming.
            float signedAngle = sign * angleToTarget;

            // the min/max calls are because sometimes the angle is upside down and starts struggling instead of bending
            struggleAnimState.normalizedTime = Mathf.Lerp(struggleAnimState.normalizedTime, Mathf.Max(0.0f, Mathf.Min(0.4f, 0.2f + 0.3f * signedAngle / Mathf.PI)), Time.deltaTime * 4);
            struggleAnimState.speed = 0f;

            // max is slightly less than struggle
            float blend = Mathf.Min(0.8f, Mathf.Max(0, 0.7f * angleToTarget / Mathf.PI));
            swimAnimState.weight = 1 - blend;
            struggleAnimState.weight = blend;
        }
    }

    public void PlayStruggleAnimation()
    {
        // Swim is turned off first. Animation.Play then stops the other clips, and in the fallback
        // branch it re-enables swim, which runs at speed 1.5 for fish without a struggle clip.
        swimAnimState.enabled = false;
        swimAnimState.weight = 0f;

        if (struggleAnimState)
        {
            myAnimation.Play("struggle");
            struggleAnimState.weight = 1.0f;
            struggleAnimState.speed = 0.75f;
        }
        else
        {
            myAnimation.Play("swim");
            swimAnimState.weight = 1.0f;
            swimAnimState.speed = 1.5f;
        }
    }

    /// <summary>
    /// Saves the current time of the clip that RestoreAnimation will resume, then shows swim at a
    /// quarter of its cycle. RestoreAnimation has to follow to go back.
    /// </summary>
    public void SetStraight()
    {
        if (struggleAnimState)
        {
            saveAnimationTime = struggleAnimState.time;
        }
        else
        {
            saveAnimationTime = swimAnimState.time;
        }

        myAnimation.Play("swim");
        swimAnimState.normalizedTime = 0.25f;
    }

    public void RestoreAnimation()
    {
        if (struggleAnimState)
        {
            myAnimation.Play("struggle");
            struggleAnimState.time = saveAnimationTime;
        }
        else
        {
            myAnimation.Play("swim");
            swimAnimState.time = saveAnimationTime;
        }
    }
}
