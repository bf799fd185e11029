/*
 * Treats every result except Success as a failure; ThrowIfFail then throws an IOException whose
 * message is the result's enum name.
 */
using System.IO;

namespace TalneNex.Tortarex.Device;

public static class OperationResultsExtensions
{
    public static void ThrowIfFail(this OperationResults result)
    {
        if (result == OperationResults.Success)
            return;
        if (result.IsFail())
            throw new IOException(result.ToString("G"));
    }

    public static bool IsFail(this OperationResults result) => result != OperationResults.Success;
}
