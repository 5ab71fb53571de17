using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Chooses which unsold catches close a fishmonger deal.
/// </summary>
public class DealPicker
{
    /// <summary>
    /// For each requirement, catches of its species are taken until their weight reaches `needs`:
    /// the lightest catch that alone covers what is still missing ends the pick; while none does,
    /// the heaviest is taken. This keeps the weight sold beyond the deal small. Returns the
    /// picked catches, or null when a requirement can't be reached.
    /// </summary>
    public ArrayList PickCatchesForDeal(SellableCatch[] catches, Deal deal)
    {
        ArrayList picked = new ArrayList();
        foreach (DealRequirement req in deal.requirements)
        {
            List<SellableCatch> left = catches.Where(c => c.fish_type == req.fish_type).OrderBy(c => c.weight).ToList();
            int missing = req.needs;
            while (missing > 0)
            {
                if (left.Count == 0)
                {
                    return null;
                }
                SellableCatch pick = left.FirstOrDefault(c => c.weight >= missing) ?? left[left.Count - 1];
                left.Remove(pick);
                picked.Add(pick);
                missing -= pick.weight;
            }
        }
        return picked;
    }
}
