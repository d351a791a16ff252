/*
 * Holds the learned barcodes as one set that can be swapped whole. Clearing puts in a new empty
 * set, and the next save writes that set as an empty "@q" line.
 */
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private LearnedBarcodes _NewBarcodes = new LearnedBarcodes();

    public LearnedBarcodes NewBarcodes
    {
      get { return _NewBarcodes; }
      private set { _NewBarcodes = value; }
    }
    public void RemoveAllLearnedBarcodes()
    {
      NewBarcodes = new LearnedBarcodes();
    }
  }
}
