/*
 * Declares one lookup that returns a string for an ID and a Taal value.
 */
using Microsoft.Extensions.Logging;
using DORNEFEN.Core.Extensions;
using System.Collections.Concurrent;

namespace DORNEFEN.Interfaces
{
    public interface ITaal
    {
        // returns language string
        string GetString(string ID, string Taal);
    }
}
