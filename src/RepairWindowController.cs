/*
 * Assembly-internal callback signature that receives a Texture2D snapshot.
 */
using UnityEngine;
internal delegate void delSnapshotComplete(Texture2D tex);
