/*
 * Null guard for arguments, written as an extension that returns its value so the check and the
 * pass-on fit in one expression.
 */
namespace Evsanix.DataCapture.Core.Additions
{
    using System;
    using System.Runtime.CompilerServices;

    internal static class ArgumentValidation
    {
        internal static T RequireNotNull<T>(this T obj,
            string parameterName,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (parameterName == null)
            {
                throw new ArgumentNullException(nameof(parameterName));
            }

            // The caller attributes fill in the calling member, file and line for the message. For
            // a non-nullable value type this test is never true.
            if (obj == null)
            {
                throw new ArgumentNullException(parameterName,
                    $"Argument is null. " +
                    $"CallerMemberName={memberName}, " +
                    $"CallerFilePath={sourceFilePath}, " +
                    $"CallerSourceLineNumber={sourceLineNumber}");
            }

            return obj;
        }
    }
}
