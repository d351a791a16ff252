using System;
using System.Data.SqlClient;
using System.Linq;
using sollevik;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class MobileDevice
    {
        /// <summary>
        /// Handheld number.
        /// </summary>
        public int HandheldNid { get; set; }


        /// <summary>
        /// The Recognition key.
        /// </summary>
        public string RecKey { get; set; }


        /// <summary>
        /// The name of the application.
        /// </summary>
        public string ApplicationName { get; set; }


        /// <summary>
        /// The application version.
        /// </summary>
        public string ApplicationVersion { get; set; }


        /// <summary>
        /// The name of the SQL server.
        /// </summary>
        public string SqlServer { get; set; }


        /// <summary>
        /// The user for checking credentials.
        /// </summary>
        public string SqlUser { get; set; }


        /// <summary>
        /// True to use integrated security for checking credentials.
        /// </summary>
        public bool IntegratedSecurity { get; set; }


        /// <summary>
        /// The password for checking credentials.
        /// </summary>
        public string SqlPassword { get; set; }


        /// <summary>
        /// The name of the SQL database.
        /// </summary>
        public string SqlDatabase { get; set; }


        /// <summary>
        /// Encoded version of the platform version, for use in diagnostics.
        /// </summary>
        public string PlatformVersionString { get; set; }


        /// <summary>
        /// The timestamp for the extract.
        /// </summary>
        public DateTime TimeStamp { get; set; }


        /// <summary>
        /// Sync session number.
        /// </summary>
        public int SyncSessionNid { get; set; }


        /// <summary>
        /// The begin timestamp of the sync session creating the download, as it was on the Host when the download
        /// was generated.
        /// </summary>
        public DateTime SyncTimestamp { get; set; }
        


        /// <summary>
        /// Single-character tags for each field in the encrypted blob; the characters are stored in
        /// the blob, so changing one leaves existing blobs unreadable for that field.
        /// </summary>
        private enum eToken
        {
            /// <summary>
            /// ID
            /// </summary>
            HandheldNid = 'h',
            /// <summary>
            /// Recognition Key
            /// </summary>
            RecKey = 'k',
            /// <summary>
            /// Name
            /// </summary>
            ApplicationName = 'n',
            /// <summary>
            /// Version
            /// </summary>
            ApplicationVersion = 'v',
            SqlServer = 's',
            SqlUser = 'u',
            IntegratedSecurity = 'i',
            SqlPassword = 'p',
            SqlDatabase = 'd',
            PlatformVersionString = 'x',
            /// <summary>
            /// TimeStamp
            /// </summary>
            TimeStamp = 't',
            SyncSessionNid = 'y',
            SyncTimestamp = 'm',
        }


        /// <summary>
        /// Set some fields from a download file that are needed for uploading an updated mobile device extract.
        /// </summary>
        public void InitializeSyncData(MobileDownload MobileDownload)
        {
            // Only the sync session fields are copied; every other setting keeps its current
            // value.
            SyncSessionNid = MobileDownload.HandheldRecord.SyncSessionNid;
            SyncTimestamp = MobileDownload.HandheldRecord.SyncTimestamp;
        }


        /// <summary>
        /// Convert to an encrypted token blob.
        /// </summary>
        public string ToBlob()
        {
            // Every field is written, including empty strings and false, so a blob read back
            // always carries the full set of tags.
            TokenBlob blob = new TokenBlob();
            blob.AddInt((char)eToken.HandheldNid, this.HandheldNid);
            blob.AddString((char)eToken.RecKey, this.RecKey);
            blob.AddString((char)eToken.ApplicationName, this.ApplicationName);
            blob.AddString((char)eToken.ApplicationVersion, this.ApplicationVersion);
            blob.AddString((char)eToken.SqlServer, this.SqlServer);
            blob.AddString((char)eToken.SqlUser, this.SqlUser);
            blob.AddBool((char)eToken.IntegratedSecurity, this.IntegratedSecurity);
            blob.AddString((char)eToken.SqlPassword, this.SqlPassword);
            blob.AddString((char)eToken.SqlDatabase, this.SqlDatabase);
            blob.AddString((char)eToken.PlatformVersionString, this.PlatformVersionString);
            blob.AddDateTime((char)eToken.TimeStamp, this.TimeStamp);
            blob.AddInt((char)eToken.SyncSessionNid, this.SyncSessionNid);
            blob.AddDateTime((char)eToken.SyncTimestamp, this.SyncTimestamp);
            string result = blob.ToString();
            // The token text is encrypted as a whole, so nothing in the stored result can be read
            // without Security.Decrypt.
            string encrypted = Security.Encrypt(result);
            return encrypted;
        }


        /// <summary>
        /// Construct from token blob.
        /// </summary>
        public MobileDevice(string encryptedText)
        {
            string blob;
            // A tab marks text that is still a plain token blob, so it is parsed directly instead
            // of being decrypted; this assumes encrypted text never contains a tab.
            if (encryptedText.IndexOf('\t') >= 0)
                blob = encryptedText;
            else
                blob = Security.Decrypt(encryptedText);
            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                // Unknown tags cast to an undefined enum value and fall through the switch, so a
                // blob with extra fields still loads; absent fields keep their defaults.
                eToken token = (eToken)field.Token;
                switch (token)
                {
                    case eToken.HandheldNid:
                        this.HandheldNid = field.IntValue;
                        break;
                    case eToken.RecKey:
                        this.RecKey = field.StringValue;
                        break;
                    case eToken.ApplicationName:
                        this.ApplicationName = field.StringValue;
                        break;
                    case eToken.ApplicationVersion:
                        this.ApplicationVersion = field.StringValue;
                        break;
                    case eToken.SqlServer:
                        this.SqlServer = field.StringValue;
                        break;
                    case eToken.SqlUser:
                        this.SqlUser = field.StringValue;
                        break;
                    case eToken.IntegratedSecurity:
                        this.IntegratedSecurity = field.BoolValue;
                        break;
                    case eToken.SqlPassword:
                        this.SqlPassword = field.StringValue;
                        break;
                    case eToken.SqlDatabase:
                        this.SqlDatabase = field.StringValue;
                        break;
                    case eToken.PlatformVersionString:
                        this.PlatformVersionString = field.StringValue;
                        break;
                    case eToken.TimeStamp:
                        this.TimeStamp = field.DateTimeValue;
                        break;
                    case eToken.SyncSessionNid:
                        this.SyncSessionNid = field.IntValue;
                        break;
                    case eToken.SyncTimestamp:
                        this.SyncTimestamp = field.DateTimeValue;
                        break;
                }
            }
        }


        public MobileDevice()
        {
            // Only a new device gets the current time; the blob constructor leaves TimeStamp at
            // its default unless the blob carries one.
            this.TimeStamp = DateTime.Now;
        }
        
    }
}
