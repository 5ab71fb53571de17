using Common;
using Common.Helpers;
using Velvelor.WidgetHelpers;
using Service;
using TFCSocial;
using UnityEngine;
/// <summary>
/// It takes no arguments, so handlers must get member data themselves.
/// </summary>
public delegate void delOnShowMembers();
