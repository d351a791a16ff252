/*
 * Lists the DEX log token codes.
 */
namespace DEXLib {
  public enum DexLogToken {
      /// <summary>
      /// The codes start at 257, so every token lies above the 0–255 range of a byte value. Each
      /// later member takes the next integer, so DexLogMilli2 is 258, and inserting a member
      /// mid-list shifts every later value.
      /// </summary>
      DexLogTime6 = 257,
      DexLogMilli2,
      DexLogMilli4,
      DexLogRead,
      DexLogSend,
      DexLogError2,
      DexLogStartBlock,
      DexLogEndBlock,
      DexLogKeepBlock,
      DexLogCompressedBlock,
      DexLogTimeout,
      DexLogCancelled,
      DexLogDiscardBadCRC,
      DexLogDiscardDuplicate,
      DexLogDle0,
      DexLogDle1,
      DexLogDleSoh,
      DexLogDleStx,
      DexLogDleEtx,
      DexLogPA1Star,
      DexLogPA2Star,
      DexLogPA3Star,
      DexLogPA4Star,
      DexLogMilli0,
      DexLogMilli1,
      DexLogErrorMessage,
      DexLogAPColumnFixup,
      DexLogUnidentifiedMachine,
      DexLogNote,
      DexLogDexID,
      DexLogMissingParserRules,
      DexLogStar0,
      DexLogStar1,
      DexLogStar2,
      DexLogStar3,
      DexLogStar4,
      DexLogStar5,
      DexLogStar6,
      DexLogStar7,
      DexLogStar8,
      DexLogStar9,
      DexLogUnknownColumn,
    }

}
