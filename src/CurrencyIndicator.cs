/*
 * Shows one of two currency icons according to the public type field, which can be changed from
 * outside. Update reapplies the field when it changes or when both icons are somehow active at
 * once.
 */
using UnityEngine;

public class CurrencyIndicator : MonoBehaviour
{

    public UISprite iconHard;
    public UISprite iconSoft;
    public Type type;

    Type currentType;

    void Start()
    {
        currentType = type;
        SetType(currentType);
    }

    void Update()
    {
        if (currentType != type || (iconHard.gameObject.activeSelf && iconSoft.gameObject.activeSelf))
        {
            currentType = type;
            SetType(currentType);
        }
    }

    public void SetType(Type _type)
    {
        iconHard.gameObject.SetActive(_type == Type.HARD);
        iconSoft.gameObject.SetActive(_type == Type.SOFT);
        type = _type;
    }

    public enum Type
    {
        SOFT,
        HARD}

    ;
}
