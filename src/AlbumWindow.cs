using UnityEngine;

/// <summary>
/// The album page of a player (param[0]): loads the album and shows the species of the last
/// catch, else the first entry, in its AlbumFishEpic; SetData shows a given entry.
/// </summary>
public class AlbumWindow : ModalWindow
{
	public AlbumFishEpic fishEpic;

	public override void OnShow(int[] param)
	{
		FishingClubInterface api = FishingClubInterface.GetInstance();
		fishEpic.SetData(null);
		api.GetAlbum(param[0], (AlbumEntry[] entries) =>
		{
			if (entries == null || entries.Length == 0)
			{
				return;
			}
			AlbumEntry shown = entries[0];
			foreach (AlbumEntry e in entries)
			{
				if (api.lastCatch != null && e.fish_type_id == api.lastCatch.fish.fish_type.id)
				{
					shown = e;
				}
			}
			fishEpic.SetData(shown);
		});
	}

	public override void SetData(TFCGameObject data)
	{
		fishEpic.SetData(data as AlbumEntry);
	}
}
