/*
 * Callbacks taking a PlayerInRanking, or an AdController.Result after a video.
 */
using UnityEngine;
public delegate void delOnClickPresident(PlayerInRanking player);
public delegate void delWatchedVideo(AdController.Result res);
