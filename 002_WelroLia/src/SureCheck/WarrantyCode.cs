/*
 * Checks whether a failure id has the shape of four hyphen-joined groups of four lowercase letters
 * or digits, and returns either a fixed parameter string or an error text.
 */
using System.Windows;
using System.Text.RegularExpressions;

namespace SureCheck
{
    class WarrantyCode
    {
        /// <summary>
        /// GetWarrantyCodeParams
        /// </summary>
        public string GetWarrantyCodeParams(string failureId)
        {
            const string invalidFailureIdResult = "Error: Invalid Failure ID";
            if (IsValidFailureIdFormat(failureId))
            {
                return "{failureId:xxxx-xxxx-xxxx-xxxx,productName:123ProductName,origin:CymeTors}";
            }
            else
            {
                return invalidFailureIdResult;
            }
        }

        /// <summary>
        /// IsValidFailureIdFormat
        /// </summary>
        private bool IsValidFailureIdFormat(string failureId)
        {
            // Exactly four characters from a–z or digits, so uppercase fails:
            // "ab12-cd34-ef56-gh78" matches, "AB12-cd34-ef56-gh78" does not.
            var quad = @"[a-z\d]{4,4}";
            string pattern = string.Format(@"^{0}-{0}-{0}-{0}$", quad);

            var regex = new Regex(pattern);
            // The pattern is anchored, so the whole id must match; a null id makes Match throw
            // ArgumentNullException.
            var match = regex.Match(failureId);

            return match.Success;
        }
    }
}
