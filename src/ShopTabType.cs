/// <summary>
/// Shop tab kinds with explicit consecutive values from zero to seven, Rod first, Sale last.
/// </summary>
public enum ShopTabType
{
    Rod = 0,
    Line = 1,
    Bait = 2,
    Hook = 3,
    Gadget = 4,
    Special = 5,
    Real_Money = 6,
    Sale = 7,
}
