/*
 * Holds one truck inventory signature and converts it to and from a TokenBlob line. FromBlob
 * starts from a default signature and overwrites each field whose token it finds. ToBlob writes
 * all four tokens, passing the vectors through SignatureVector.Serialize, and FromBlob reads them
 * back with SignatureVector.Deserialize.
 */
using System;
using System.Linq;
using sollevik;

namespace MobileDatabase.Upload
{
    /// <summary>
    /// A signature given on a truck's inventory (driver or checker, at checkout or check-in).
    /// An upload keeps at most one of each type; uploaded as "@@s" lines.
    /// </summary>
    public class TruckInventorySignature
    {
        private enum eToken
        {
            SignatureType = 'a',
            EmpNid = 'b',
            SignedTime = 'c',
            SignatureVectors = 'd',
        }

        public eTruckInventorySignatureType SignatureType { get; private set; }
        public int EmpNid { get; private set; }
        public DateTime SignedTime { get; private set; }
        public SignatureVector[] SignatureVectors { get; private set; }

        public TruckInventorySignature(eTruckInventorySignatureType signatureType, int empNid, DateTime signedTime, SignatureVector[] signatureVectors)
        {
            this.SignatureType = signatureType;
            this.EmpNid = empNid;
            this.SignedTime = signedTime;
            // The array is stored as given, so the caller and this signature share it.
            this.SignatureVectors = signatureVectors;
        }

        public static TruckInventorySignature FromBlob(string blob)
        {
            // With these defaults, a blob that lacks a token leaves the default type, employee 0,
            // DateTime.MinValue or an empty vector array, so SignatureVectors is not null when the
            // vector token is missing.
            var signature = new TruckInventorySignature(default(eTruckInventorySignatureType), 0, DateTime.MinValue, new SignatureVector[0]);
            foreach (var field in TokenBlob.Tokens(blob))
            {
                // Unknown tags match no case and are ignored; a repeated tag keeps its last value.
                switch ((eToken)field.Token)
                {
                    case eToken.SignatureType: signature.SignatureType = (eTruckInventorySignatureType)field.IntValue; break;
                    case eToken.EmpNid: signature.EmpNid = field.IntValue; break;
                    case eToken.SignedTime: signature.SignedTime = field.DateTimeValue; break;
                    case eToken.SignatureVectors: signature.SignatureVectors = SignatureVector.Deserialize(field.StringValue).ToArray(); break;
                }
            }
            return signature;
        }

        public string ToBlob()
        {
            var b = new TokenBlob();
            b.AddInt((char)eToken.SignatureType, (int)this.SignatureType);
            b.AddInt((char)eToken.EmpNid, this.EmpNid);
            b.AddDateTime((char)eToken.SignedTime, this.SignedTime);
            b.AddString((char)eToken.SignatureVectors, SignatureVector.Serialize(this.SignatureVectors));
            return b.ToString();
        }
    }
}
