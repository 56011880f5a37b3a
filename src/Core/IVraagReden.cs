namespace DORNEFEN.Core
{
    /// <summary>
    /// Asks the user for a reason and returns it.
    /// </summary>
    public interface IVraagReden
    {
        /// <summary>
        /// Vraagt een reden
        /// </summary>
        /// <param name="uitlegResId">Resourcetabel code voor omschrijving van de vraag</param>
        string GeefReden(string uitlegResId);
    }
}
