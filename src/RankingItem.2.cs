using Constants;
using UnityEngine;
using Util = Common.Helpers.Util;
/// <summary>
/// The type is passed along with the id so one handler can serve every RankingItem.Type.
/// </summary>
public delegate void delOnClickRankItem(RankingItem.Type type, int id);
