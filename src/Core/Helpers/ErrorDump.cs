using System;
using Microsoft.Extensions.Logging;

namespace DORNEFEN.Core.Helpers;

public static class ErrorDump
{
	/// <summary>
	/// Writes the exception, with its stack trace and inner exceptions, to the log of the caller's
	/// sGlobals.LoggerFactory.
	/// </summary>
	public static void DumpError(Exception ex) {
		sGlobals.LoggerFactory.CreateLogger(nameof(ErrorDump)).LogError(ex, ex.Message);
	}
}
