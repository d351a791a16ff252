/*
 * Declares callbacks to reset an echo, echo progress characters and echo DEX dumps.
 */
namespace DEXLib
{
    public interface DexEcho
    {
	    void Reset();
        void echoProgressCharacter(char chr);
        void echoDexDump(DexDump DexDump);
    }
}
