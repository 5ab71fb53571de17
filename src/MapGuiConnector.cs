/*
 * Callback signature receiving a loaded Texture together with its url string.
 */
using UnityEngine;
public delegate void delOnImageLoaded(Texture tex, string url);
