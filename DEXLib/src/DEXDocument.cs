/*
 * Holds the raw DEX document text together with its sequence map entries.
 */
using System.Security;

namespace DEXLib
{
    public class DEXDocument
    {
        public string RawDocument { get; set; }
        public DEXSequenceMap[] DEXSequenceMap { get; set; }
    }
}
