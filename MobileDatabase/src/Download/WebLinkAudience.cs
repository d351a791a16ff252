/*
 * Download record that adds one audience-type field, read as an integer after the base fields and
 * cast to eWebLinkAudience.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public class WebLinkAudience : PlusOptionRecord
    {
		public WebLinkAudience() { }

        internal WebLinkAudience(FieldScanner rr) : base (rr)
        {
            this.AudienceType = (eWebLinkAudience)rr.FetchInt();
        }

        public eWebLinkAudience AudienceType { get; set; }
    }
}
