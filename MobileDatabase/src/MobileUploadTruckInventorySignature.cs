/*
 * Keeps one truck inventory signature per signature type. Adds and removals change the dictionary
 * first and then journal "@@s" lines, with removals writing the type as an integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private Dictionary<eTruckInventorySignatureType, Upload.TruckInventorySignature> _truckInventorySignatures = new Dictionary<eTruckInventorySignatureType, Upload.TruckInventorySignature>();

    public IEnumerable<Upload.TruckInventorySignature> TruckInventorySignatures { get { return _truckInventorySignatures.Values; } }
    public int NbrTruckInventorySignatures { get { return _truckInventorySignatures.Count(x => true); } }

    public void AddOrReplaceTruckInventorySignature(Upload.TruckInventorySignature signature)
    {
      AddOrReplaceTruckInventorySignatureCore(signature);
      AppendAndBackupTruckInventorySignature(signature);
    }

    private void AddOrReplaceTruckInventorySignatureCore(Upload.TruckInventorySignature signature)
    {
      _truckInventorySignatures[signature.SignatureType] = signature;
    }

    public void RemoveTruckInventorySignature(eTruckInventorySignatureType signatureType)
    {
      RemoveTruckInventorySignatureCore(signatureType);
      AppendAndBackupTruckInventorySignatureRemoval(signatureType);
    }

    private void RemoveTruckInventorySignatureCore(eTruckInventorySignatureType signatureType)
    {
      _truckInventorySignatures.Remove(signatureType);
    }
  }
}
