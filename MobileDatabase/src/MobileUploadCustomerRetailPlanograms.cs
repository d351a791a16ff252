/*
 * Keeps one customer retail planogram per identifying key; a later planogram for the same key
 * replaces the earlier one. Each add is journaled as "@@e" before it is stored. The lookup returns
 * null for an unknown key.
 */
using System.Collections.Generic;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private readonly Dictionary<CustomerRetailPlanogram.IdentifyingKey, CustomerRetailPlanogram> _customerRetailPlanograms = new Dictionary<CustomerRetailPlanogram.IdentifyingKey, CustomerRetailPlanogram>();

    public IEnumerable<CustomerRetailPlanogram> CustomerRetailPlanograms { get { return _customerRetailPlanograms.Values; } }
    public int NbrCustomerRetailPlanograms { get { return _customerRetailPlanograms.Count; } }

    public CustomerRetailPlanogram GetCustomerRetailPlanogramForIdentifyingKey(CustomerRetailPlanogram.IdentifyingKey key)
    {
      return _customerRetailPlanograms.ContainsKey(key) ? _customerRetailPlanograms[key] : null;
    }

    public void AddOrReplaceCustomerRetailPlanogram(CustomerRetailPlanogram customerRetailPlanogram)
    {
      AppendAndBackupCustomerRetailPlanogram(customerRetailPlanogram);
      AddOrReplaceCustomerRetailPlanogramCore(customerRetailPlanogram);
    }

    /// <summary>
    /// The loader and the public add share this keyed assignment, so replayed lines replace exactly
    /// as live adds do.
    /// </summary>
    private void AddOrReplaceCustomerRetailPlanogramCore(CustomerRetailPlanogram newCustomerRetailPlanogram)
    {
      _customerRetailPlanograms[newCustomerRetailPlanogram.IdenfifyingKey] = newCustomerRetailPlanogram;
    }
  }
}
