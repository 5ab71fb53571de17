/*
 * Shrinks this object each frame when the screen is shorter than refHeight, by the square of the
 * height ratio; half the height gives scale 0.25.
 */
using UnityEngine;

public class DynamicScale : MonoBehaviour
{
    public int refHeight;

    Transform trans;

    void Start()
    {
        trans = transform;
    }

    void Update()
    {
        if (Screen.height < refHeight)
        {
            trans.localScale = Vector3.one * Mathf.Pow((float)(Screen.height) / (float)(refHeight), 2f);
        }
        else
        {
            trans.localScale = Vector3.one;
        }
    }
}
