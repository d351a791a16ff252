/*
 * Keeps at most one pallet validation per pallet ID in a public dictionary, journaling each add
 * and removal as a "@G" line. RecordedBayPalletValidations builds a new list on every read, so
 * changes to that list do not reach the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    public Dictionary<string, BayPalletValidation> RecordedBayPalletValidationsByPalletID = new Dictionary<string, BayPalletValidation>();

    public List<BayPalletValidation> RecordedBayPalletValidations
    {
      get { return RecordedBayPalletValidationsByPalletID.Values.ToList(); }
    }

    public void AddOrReplaceBayPalletValidation(BayPalletValidation palletBayValidation)
    {
      RecordedBayPalletValidationsByPalletID[palletBayValidation.PalletID] = palletBayValidation;
      AppendAndBackupBayPalletValidation(palletBayValidation);
    }

    public void RemoveBayPalletValidation(string palletID)
    {
      RecordedBayPalletValidationsByPalletID.Remove(palletID);
      AppendAndBackupBayPalletValidationRemoval(palletID);
    }
  }
}
