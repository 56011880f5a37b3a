/*
 * Declares one method taking a title, text, a warning-icon flag and an optional vraag flag.
 */
namespace DORNEFEN.Core
{
    public interface IMeldingGever
    {

        void GeefMelding(string title, string meldingen, bool bWarningIcon, bool vraag = false);
    }
}
