/*
 * Two callbacks: one parameterless, one taking a bool flag and a Unity GameObject.
 */
using UnityEngine;
public delegate void delOnRepairCompleted();
public delegate void delOnShowRepair(bool b, GameObject go);
