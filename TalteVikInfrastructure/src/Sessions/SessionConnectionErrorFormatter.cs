/*
 * Turns a connection exception into a single display string. A null exception gives the unknown
 * text, and access denial anywhere in the exception tree gives the access-denied text. Otherwise
 * the result is the innermost exception's trimmed message, or the unknown text when that message
 * is empty. Aggregates are searched through every inner exception for access denial, but are
 * unwrapped for the message only when they flatten to exactly one.
 */
using TalteVik.Domain.Language;

namespace TalteVik.Infrastructure.Sessions
{
    /// <summary>
    /// 연결 예외를 사용자 표시용 상세 문자열로 정규화한다.
    /// </summary>
    internal static class SessionConnectionErrorFormatter
    {
        /// <summary>
        /// 원본 예외 메시지를 우선 노출하고, 접근 거부(포트 점유) 오류는 안내 문구로 정규화한다.
        /// </summary>
        public static string BuildDetail(Exception ex)
        {
            if (ex == null)
                return AppText.Msg_Unknown;

            // Access denial is checked first, so it replaces the root message even when the denial
            // sits in an outer wrapper.
            if (IsAccessDeniedInChain(ex))
                return AppText.Err_Connect_AccessDenied;

            string detail = (GetRootException(ex).Message ?? string.Empty).Trim();
            return detail.Length > 0 ? detail : AppText.Msg_Unknown;
        }

        /// <summary>
        /// 예외 체인의 가장 안쪽 원인 예외를 찾는다.
        /// </summary>
        private static Exception GetRootException(Exception ex)
        {
            if (ex is AggregateException aggregateEx)
            {
                // Flatten merges nested aggregates; for example, an aggregate that holds an
                // aggregate with one inner exception becomes that single inner exception. With
                // several inner exceptions, the code falls through to the InnerException chain,
                // which for an AggregateException starts at its first inner exception.
                AggregateException flattened = aggregateEx.Flatten();
                if (flattened.InnerExceptions.Count == 1 && flattened.InnerExceptions[0] != null)
                    return GetRootException(flattened.InnerExceptions[0]);
            }

            Exception cur = ex;
            // Walks to the last exception in the chain, whose message is the one shown.
            while (cur.InnerException != null)
                cur = cur.InnerException;
            return cur;
        }

        private static bool IsAccessDeniedInChain(Exception ex)
        {
            if (IsAccessDeniedCore(ex))
                return true;

            if (ex is AggregateException aggregateEx)
            {
                foreach (Exception inner in aggregateEx.InnerExceptions)
                {
                    if (inner != null && IsAccessDeniedInChain(inner))
                        return true;
                }
            }

            // Recursion follows both the aggregate's list and the single InnerException chain, so
            // every path in the tree is searched.
            if (ex.InnerException != null)
                return IsAccessDeniedInChain(ex.InnerException);

            return false;
        }

        private static bool IsAccessDeniedCore(Exception ex)
        {
            if (ex is UnauthorizedAccessException)
                return true;

            const int E_ACCESSDENIED = unchecked((int)0x80070005);
            // The constant is the Windows access-denied HRESULT, compared against the exception's
            // own HResult.
            if (ex.HResult == E_ACCESSDENIED)
                return true;

            string message = ex.Message ?? string.Empty;
            // These are case-insensitive substring matches in any order; for example, "Access to
            // the port is denied." matches, and so does "Permission denied".
            if (message.IndexOf("access", StringComparison.OrdinalIgnoreCase) >= 0
                && message.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            if (message.IndexOf("permission", StringComparison.OrdinalIgnoreCase) >= 0
                && message.IndexOf("denied", StringComparison.OrdinalIgnoreCase) >= 0)
                return true;

            return false;
        }
    }
}
