/*
 * Callback signature taking a FacebookFriend and a selection flag, and returning a bool.
 */
using UnityEngine;
public delegate bool delOnSelectedFriend(FacebookFriend ff, bool selected);
