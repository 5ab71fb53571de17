/*
 * Callback signature with no parameters and no return value.
 */
using UnityEngine;
public delegate void delOnShowMembers();
