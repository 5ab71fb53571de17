using UnityEngine;
using System;

// Properties in TFCGameObject classes with this attribute will not be parsed from a JSON string

[AttributeUsage (AttributeTargets.Property, AllowMultiple = true)]
public class NotInJSON : Attribute {

}
