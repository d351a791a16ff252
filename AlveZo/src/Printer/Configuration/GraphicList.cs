/*
 * Exposes the {GR?} reply as one field under the empty key and hands its text to GraphicData.Parse
 * to build a list of graphics.
 */
using System.Collections.Generic;

namespace AlveZo.Printer.Configuration
{
    public class GraphicList : PrinterState
    {
        #region .: Constructors :.

        public GraphicList()
            : base()
        {
            m_QueryDescription = "Graphic List";
            m_Query = "{GR?}";
            m_QueryResponseHeader = "{GR!";
            AddName("", "Graphics");
        }

        #endregion

        #region .: Properties :.

        public bool Graphics_IsPresent
        {
            get { return ContainsData("") && IsString(""); }
        }
        public List<GraphicData> Graphics
        {
            get
            {
                // Parses again on every read and returns a new list; when no data is stored, an
                // empty string goes to GraphicData.Parse.
                return GraphicData.Parse(ContainsData("") ? QueryResult("") : "");
            }
        }

        #endregion
    }
}
