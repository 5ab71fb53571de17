/// <summary>
/// Three callbacks that deliver one page of clubs or ranks, with page number, page count and total
/// entries.
/// </summary>
public delegate void PagedClubCallback( Club[] ranks, int page, int pages, int total_entries );

public delegate void PagedClubRankCallback( ClubRank[] ranks, int page, int pages, int total_entries );

public delegate void PagedPlayerRankCallback( PlayerRank[] ranks, int page, int pages, int total_entries );
