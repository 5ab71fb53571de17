/*
 * Callbacks for needle hover and click, each taking a MapNeedle, plus a parameterless one.
 */
using UnityEngine;
public delegate void needleHover(MapNeedle needle);
public delegate void needleClicked(MapNeedle needle);
public delegate void AllRequestsDequeuedDelegate();
