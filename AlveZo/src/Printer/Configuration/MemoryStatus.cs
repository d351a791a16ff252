/*
 * Reads the printer's memory sizes and remaining space through the {MY?} query. The inherited
 * PrinterState parsing splits the reply body after {MY!} into key:value pairs on ';', and the
 * getters convert each value after an Update. Every value except FlashType is a number, read by
 * Parse_long and checked by IsInteger.
 */
namespace AlveZo.Printer.Configuration {
    public class MemoryStatus : PrinterState {
        // Parameters
        public bool DownloadMemoryRemaining_IsPresent { get { return ContainsData(DOWNLOAD_MEMORY_REMAINING_KEY) && IsInteger(DOWNLOAD_MEMORY_REMAINING_KEY); } }
        /// <summary>
        /// Parse_long keeps only the leading digits and signs, so DR:512K gives 512; an empty value
        /// such as DR: gives 0 and makes the _IsPresent getter false.
        /// </summary>
        public long DownloadMemoryRemaining { get { return Parse_long(DOWNLOAD_MEMORY_REMAINING_KEY); } }
        public bool DownloadMemoryTotal_IsPresent { get { return ContainsData(DOWNLOAD_MEMORY_TOTAL_KEY) && IsInteger(DOWNLOAD_MEMORY_TOTAL_KEY); } }
        public long DownloadMemoryTotal { get { return Parse_long(DOWNLOAD_MEMORY_TOTAL_KEY); } }
        public bool EEPROMSize_IsPresent { get { return ContainsData(EEPROM_SIZE_KEY) && IsInteger(EEPROM_SIZE_KEY); } }
        /// <summary>
        /// Values are limited to the int range because Parse_long parses with int.Parse, so a size
        /// above 2147483647 reads as 0 and its _IsPresent getter reports false.
        /// </summary>
        public long EEPROMSize { get { return Parse_long(EEPROM_SIZE_KEY); } }
        public bool FlashType_IsPresent { get { return ContainsData(FLASH_TYPE_KEY) && IsString(FLASH_TYPE_KEY); } }
        /// <summary>
        /// FlashType is read as text and is null when FM is absent.
        /// </summary>
        public string FlashType { get { return Parse_string(FLASH_TYPE_KEY); } }
        public bool DownloadFormatMemoryRemaining_IsPresent { get { return ContainsData(DOWNLOAD_FORMAT_MEMORY_REMAINING_KEY) && IsInteger(DOWNLOAD_FORMAT_MEMORY_REMAINING_KEY); } }
        public long DownloadFormatMemoryRemaining { get { return Parse_long(DOWNLOAD_FORMAT_MEMORY_REMAINING_KEY); } }
        public bool FlashMemorySize_IsPresent { get { return ContainsData(FLASH_MEMORY_SIZE_KEY) && IsInteger(FLASH_MEMORY_SIZE_KEY); } }
        public long FlashMemorySize { get { return Parse_long(FLASH_MEMORY_SIZE_KEY); } }
        public bool DownloadFormatMemoryTotal_IsPresent { get { return ContainsData(DOWNLOAD_FORMAT_MEMORY_TOTAL_KEY) && IsInteger(DOWNLOAD_FORMAT_MEMORY_TOTAL_KEY); } }
        public long DownloadFormatMemoryTotal { get { return Parse_long(DOWNLOAD_FORMAT_MEMORY_TOTAL_KEY); } }
        public bool RAMSize_IsPresent { get { return ContainsData(RAM_SIZE_KEY) && IsInteger(RAM_SIZE_KEY); } }
        public long RAMSize { get { return Parse_long(RAM_SIZE_KEY); } }

        // Constants Definition
        private const string DOWNLOAD_MEMORY_REMAINING_KEY = "DR";
        private const string DOWNLOAD_MEMORY_TOTAL_KEY = "DT";
        private const string EEPROM_SIZE_KEY = "EM";
        private const string FLASH_TYPE_KEY = "FM";
        private const string DOWNLOAD_FORMAT_MEMORY_REMAINING_KEY = "FR";
        private const string FLASH_MEMORY_SIZE_KEY = "FS";
        private const string DOWNLOAD_FORMAT_MEMORY_TOTAL_KEY = "FT";
        private const string RAM_SIZE_KEY = "RS";

        public MemoryStatus()
            : base() {

            // The description heads the long ToString form, and the AddName order below, not the
            // reply's order, decides the order of known keys in ToString and QueryResults.
            m_QueryDescription = "Memory Size and Status";
            m_Query = "{MY?}";
            m_QueryResponseHeader = "{MY!";

            // Add Names of all parameters returned
            AddName(DOWNLOAD_MEMORY_REMAINING_KEY, "Download Memory Remaining");
            AddName(DOWNLOAD_MEMORY_TOTAL_KEY, "Download Memory Total");
            AddName(EEPROM_SIZE_KEY, "EEPROM Size");
            AddName(FLASH_TYPE_KEY, "Flash Type");
            AddName(DOWNLOAD_FORMAT_MEMORY_REMAINING_KEY, "Download Format Memory Remaining");
            AddName(FLASH_MEMORY_SIZE_KEY, "Flash Memory Size");
            AddName(DOWNLOAD_FORMAT_MEMORY_TOTAL_KEY, "Download Format Memory Total");
            AddName(RAM_SIZE_KEY, "RAM Size");
        }
    }
}
