/*
 * Callbacks receiving a Spot, Location or Continent; Debug is aliased to Unity's logger.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;
public delegate void delOnSpotUnlock(Spot s);
public delegate void delOnLocationUnlock(Location l);
public delegate void delOnContinentUnlock(Continent c);
