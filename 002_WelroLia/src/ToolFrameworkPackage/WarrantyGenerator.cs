/*
 * Builds the failure id of a failed test: twenty-four uppercase letters or digits in four groups
 * of six, taken from a hash of the test's id, its error level, the serial number, the extra data and
 * the start time, so the same failure always gives the same id.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ToolFrameworkPackage
{
    public class WarrantyGenerator
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private readonly string failureId;

        public WarrantyGenerator(Guid toolId, uint errorLevel, string serialNumber, string extraData, DateTime startTime)
        {
            IsValid = toolId != Guid.Empty && errorLevel != 0;
            ErrorCode = errorLevel.ToString("X4");
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(
                    $"{toolId}|{errorLevel}|{serialNumber}|{extraData}|{startTime:s}"));
                string code = new string(hash.Take(24).Select(b => Digits[b % Digits.Length]).ToArray());
                failureId = string.Join("-", Enumerable.Range(0, 4).Select(i => code.Substring(i * 6, 6)));
            }
        }

        public bool IsValid { get; }
        public string ErrorCode { get; }

        public override string ToString() => failureId;
    }
}
