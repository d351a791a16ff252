/*
 * Keeps qualified promos keyed by customer and promo code, replacing in place on a repeat and
 * journaling "@s" lines. Removal does not delete: it stores a placeholder promo for the pair with
 * EntryEmpNid 0, so the pair still appears in QualifiedPromos and in its count.
 */
using System.Collections.Generic;
using sollevik.PricingLogic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<QualifiedPromo> _QualifiedPromos = new List<QualifiedPromo>();

    public IEnumerable<QualifiedPromo> QualifiedPromos { get { return _QualifiedPromos; } }
    public int NbrQualifiedPromos { get { return _QualifiedPromos.Count; } }

    public void AddOrReplaceQualifiedPromo(QualifiedPromo QualifiedPromo)
    {
      AppendAndBackupQualifiedPromo(QualifiedPromo);
      AddOrReplaceQualifiedPromoCore(QualifiedPromo);
    }

    private void AddOrReplaceQualifiedPromoCore(QualifiedPromo QualifiedPromo)
    {
      for (var i = 0; i < _QualifiedPromos.Count; i++)
      {
        if ((_QualifiedPromos[i].CusNid == QualifiedPromo.CusNid)
          && (_QualifiedPromos[i].PromoCodeNid == QualifiedPromo.PromoCodeNid))
        {
          _QualifiedPromos[i] = QualifiedPromo;
          return;
        }
      }
      _QualifiedPromos.Add(QualifiedPromo);
    }

    public void RemoveQualifiedPromo(int cusNid, int promoCodeNid)
    {
      AppendAndBackupQualifiedPromoRemoval(cusNid, promoCodeNid);
      RemoveQualifiedPromoCore(cusNid, promoCodeNid);
    }

    private void RemoveQualifiedPromoCore(int cusNid, int promoCodeNid)
    {
      var qp = new QualifiedPromo { CusNid = cusNid, PromoCodeNid = promoCodeNid, EntryEmpNid = 0 };
      AddOrReplaceQualifiedPromoCore(qp);
    }
  }
}
