/*
 * Integer ids for ten fish species, numbered 1 to 10, exposed as compile-time constants.
 */
using UnityEngine;

public class Definitions
{
    public const int FISH_ROACH = 1;
    public const int FISH_RUDD = 2;
    public const int FISH_WHITEBREAM = 3;
    public const int FISH_VIMBABREAM = 4;
    public const int FISH_RAINBOWTROUT = 5;
    public const int FISH_GREYLING = 6;
    public const int FISH_PERCH = 7;
    public const int FISH_ZANDER = 8;
    public const int FISH_PIKE = 9;
    public const int FISH_MIRRORCARP = 10;
}
