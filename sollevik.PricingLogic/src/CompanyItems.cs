/*
 * Holds the rules that map a host warehouse and product set to a company, and resolves which
 * companies apply to an item at a warehouse. Rules come from a list, a semicolon blob, or four
 * grouped sources, and SetCompanyItems splits them into all rules and default rules. Default rules
 * have neither a warehouse nor a product set. Lookups try narrower rules first and fall back to
 * broader ones, ending at the defaults. Product-set membership is answered through a
 * ProductSetCache owned by the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
  public class CompanyItems
  {
    private CompanyItem[]     AllCompanyItems;
    private CompanyItem[]     DefaultCompanyItem;
    private     ProductSetCache ProductSetCache;

    private void SetCompanyItems(IEnumerable<CompanyItem> CompanyItems)
    {
      if (CompanyItems == null)
        AllCompanyItems = new CompanyItem[0];
      else
        AllCompanyItems = CompanyItems.ToArray();

      // If no default rule exists, CompanyItem.Default() is used, so DefaultCompanyItem is never
      // empty and GetDefaultCompanyItem can index [0] safely.
      DefaultCompanyItem = AllCompanyItems.Where(x => !x.IsByWarehouse && !x.IsByProductSet).ToArray();

      if (!DefaultCompanyItem.Any())
      {
        DefaultCompanyItem = new CompanyItem[] { CompanyItem.Default() };
      }
      else
      {
        // When every item is a default, AllCompanyItems is emptied, so lookups short-circuit to
        // DefaultCompanyItem and ToBlob writes the default items instead.
        if (AllCompanyItems.Length == DefaultCompanyItem.Length)
          AllCompanyItems = new CompanyItem[0]; //just that 1 default company item
      }
    }

    public CompanyItems(IEnumerable<CompanyItem> AllCompanyItems)
    {
      SetCompanyItems(AllCompanyItems);
      this.ProductSetCache = new ProductSetCache();
    }

    /// <summary>
    /// A null or empty blob yields no rules, so only CompanyItem.Default() remains.
    /// </summary>
    public CompanyItems(string companyItemsBlob)
      : this(FromBlob(companyItemsBlob))
    {
    }


    public CompanyItems(CompanyItem defaultCompanyItem, 
      IEnumerable<CompanyItem> companiesByWarehouse,
      IEnumerable<CompanyItem> productSetsByCompany,
      IEnumerable<CompanyItem> companyByWarehouseAndProductSet)
      : this(CombineItems(defaultCompanyItem, companiesByWarehouse, productSetsByCompany, companyByWarehouseAndProductSet))
    {

    }

    /// <summary>
    /// A null default is dropped, and the groups are concatenated in order. Concat throws
    /// ArgumentNullException if any of the three sequences is null.
    /// </summary>
    private static IEnumerable<CompanyItem> CombineItems(CompanyItem defaultCompanyItem,
      IEnumerable<CompanyItem> companiesByWarehouse,
      IEnumerable<CompanyItem> productSetsByCompany,
      IEnumerable<CompanyItem> companyByWarehouseAndProductSet)
    {
      CompanyItem[] defaultArray;
      if (defaultCompanyItem == null)
        defaultArray = new CompanyItem[0];
      else
        defaultArray = new CompanyItem[] {defaultCompanyItem};


      return defaultArray
        .Concat(companiesByWarehouse)
        .Concat(productSetsByCompany)
        .Concat(companyByWarehouseAndProductSet);
    }

    public IEnumerable<CompanyItem> GetAllCompanyItems()
    {
      return AllCompanyItems;
    }


    public IEnumerable<int> GetProductSetNids()
    {
      // This is empty when every rule is a default, because AllCompanyItems was cleared in
      // SetCompanyItems.
      return AllCompanyItems.Where(x => x.IsByProductSet).Select(x => x.ProductSetNid).Distinct();
    }


    public int GetCompanyNidForAltPackFamilyNid(IDatabaseCache databaseCache, int HostWhseNid, int AltPackFamilyNid)
    {
      // The fallback chain never returns an empty set, so this gives the company of the first
      // match in rule order.
      return GetCompanyNidsForAltPackFamilyNid(databaseCache, HostWhseNid, AltPackFamilyNid).FirstOrDefault();
    }
    
    public IEnumerable<int> GetCompanyNidsForAltPackFamilyNid(IDatabaseCache databaseCache, int HostWhseNid, int AltPackFamilyNid)
    {
      return GetCompanyItemsForAltPackFamilyNid(databaseCache, HostWhseNid, AltPackFamilyNid).Select(x => x.CompanyNid);
    }

    /// <summary>
    /// An empty result means "not limited". That happens when there are no product-set rules or the
    /// company is the default one. Otherwise it returns the alt-pack families of all product sets
    /// in that company's rules, and duplicates are not removed.
    /// </summary>
    public IEnumerable<int> GetItemsInCompany(IDatabaseCache databaseCache, int CompanyNid)
    {
      if (!HasAnyByProductSetRules())
        return new int[] { };

      var defaultCompanyItem = GetDefaultCompanyItem();

      if(defaultCompanyItem.CompanyNid == CompanyNid)
        return new int[] { }; //not limited to anything!

      var subRules = AllCompanyItems.Where(x => x.CompanyNid == CompanyNid).Select(y => y.ProductSetNid);

      return subRules.SelectMany(z => ProductSetCache.GetCompanysProductSetAltPackFamilyNidSet(databaseCache, z, true));
    }

    public bool IsValidCombination(IDatabaseCache databaseCache, int altPackFamilyNid, int companyNid, IEnumerable<int> hostWhseNids)
    {
      // An empty warehouse list gives false.
      return hostWhseNids.Any(hostWhseNid => IsValidCombination(databaseCache, altPackFamilyNid, companyNid, hostWhseNid));
    }

    public bool IsValidCombination(IDatabaseCache databaseCache, int altPackFamilyNid, int companyNid, int hostWhseNid)
    {
      var possibleMatches = GetCompanyItemsForAltPackFamilyNid(databaseCache, hostWhseNid, altPackFamilyNid);
      return possibleMatches.Any(possibleMatch => possibleMatch.CompanyNid == companyNid);
    }

    /// <summary>
    /// Tiers are tried in order: first, rules at this warehouse whose product set holds the family;
    /// second, non-warehouse rules whose product set holds it; third, this warehouse's rules
    /// without a product set, plus its product-set rules only when AltPackFamilyNid is 0; last, the
    /// defaults. For example, at warehouse 5 with family 40 in no product set, a rule (5, 0, 7) is
    /// found in the third tier and returns company 7.
    /// </summary>
    public IEnumerable<CompanyItem> GetCompanyItemsForAltPackFamilyNid(IDatabaseCache databaseCache, int HostWhseNid, int AltPackFamilyNid)
    {
      // An empty rule list means only defaults exist (see SetCompanyItems).
      if (!AllCompanyItems.Any())
        return DefaultCompanyItem;

      var possibleMatches = AllCompanyItems.Where(x => x.HostWhseNid == HostWhseNid && this.ItemInProductSet(databaseCache, x.ProductSetNid, AltPackFamilyNid)).ToArray();
      if (!possibleMatches.Any())
        possibleMatches = AllCompanyItems.Where(x => !x.IsByWarehouse && this.ItemInProductSet(databaseCache, x.ProductSetNid, AltPackFamilyNid)).ToArray();

      if (!possibleMatches.Any())
        possibleMatches = AllCompanyItems.Where(x => x.HostWhseNid == HostWhseNid && !x.IsByProductSet).Concat(AllCompanyItems.Where(y => y.HostWhseNid == HostWhseNid && AltPackFamilyNid == 0 && y.IsByProductSet)).ToArray();

      if (possibleMatches.Any())
        return possibleMatches;

      return DefaultCompanyItem;
    }

    public CompanyItem GetDefaultCompanyItem()
    {
      return DefaultCompanyItem[0];
    }

    public IEnumerable<CompanyItem> GetCompaniesByWarehouseCompanyItems()
    {
      return AllCompanyItems.Where(x => x.IsByWarehouse && !x.IsByProductSet);
    }

    public IEnumerable<CompanyItem> GetProductSetsByCompanyCompanyItems()
    {
      return AllCompanyItems.Where(x => !x.IsByWarehouse && x.IsByProductSet);
    }

    public IEnumerable<CompanyItem> GetCompanyByWarehouseAndProductSetCompanyItems()
    {
      return AllCompanyItems.Where(x => x.IsByWarehouse && x.IsByProductSet);
    }

    public bool HasAnyByProductSetRules()
    {
      return this.AllCompanyItems.Any(rule => rule.IsByProductSet);
    }

    /// <summary>
    /// Falls back from this warehouse's rules to all non-warehouse rules, then to the defaults. The
    /// result is a lazy query over the array.
    /// </summary>
    public IEnumerable<CompanyItem> GetCompaniesForWarehouse(int hostWhseNid)
    {
      var result = AllCompanyItems.Where(item => item.HostWhseNid == hostWhseNid);
      if (!result.Any())
      {
        result = AllCompanyItems.Where(item => !item.IsByWarehouse);
      }

      if (!result.Any())
      {
        result = DefaultCompanyItem;
      }

      return result;
    }

    private bool ItemInProductSet(IDatabaseCache databaseCache, int productSetNid, int altPackFamilyNid)
    {
      return this.ProductSetCache.ProductSetContainsAltPackFamilyNid(databaseCache, productSetNid, altPackFamilyNid, true);
    }

    public string ToBlob()
    {
      // Each rule is written as HostWhseNid,ProductSetNid,CompanyNid, with rules joined by ';'.
      // For example, (5, 0, 7) becomes "5,0,7". When only defaults exist, those are written, so
      // FromBlob rebuilds them.
      return string.Join(";", (AllCompanyItems.Any() ? AllCompanyItems : DefaultCompanyItem).Select(x => string.Format("{0},{1},{2}", x.HostWhseNid, x.ProductSetNid, x.CompanyNid)).ToArray());
    }

    private static IEnumerable<CompanyItem> FromBlob(string companyItemsBlob)
    {
      if (string.IsNullOrEmpty(companyItemsBlob))
      {
        return Enumerable.Empty<CompanyItem>();
      }

      var blobs = companyItemsBlob.Split(';');

      var splitItems = blobs.Select(x => x.Split(','));

      // Each segment needs at least three integer parts. int.Parse throws on bad text, and a short
      // segment fails on indexing. The query is lazy, so these errors show up when SetCompanyItems
      // calls ToArray.
      return splitItems.Select(x => new CompanyItem(int.Parse(x[0]), int.Parse(x[1]), int.Parse(x[2])));
    }
  }
}
