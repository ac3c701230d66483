/*
 * Checks a compact signed token, which is base64url text decoding to "id.expiry.signature", where
 * the signature is the base64url HMAC-SHA256 of "id.expiry" under the decoded secret. Validate
 * returns true and outputs the id only when there are exactly three parts, the expiry parses and
 * the recomputed signature matches. Any exception, such as malformed base64, yields false.
 */
using System;
using System.Security.Cryptography;
using System.Text;

public static class MiniTokenValidator
{
    public static bool Validate(string token, string base64Secret, out string userId)
    {
        userId = null;

        try
        {
            byte[] tokenBytes = Base64UrlDecode(token);
            string[] parts = Encoding.UTF8.GetString(tokenBytes).Split('.');

            if (parts.Length != 3)
                return false;

            string id = parts[0];
            string expStr = parts[1];
            string hmac = parts[2];

            if (!long.TryParse(expStr, out long exp))
                return false;

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Expiry is in Unix seconds with a 300-second grace, so exp 1000 still passes at now
            // 1300 but fails at 1301.
            if (exp + 300 < now)
                return false;

            byte[] secret = Convert.FromBase64String(base64Secret);

            string payload = id + "." + expStr;

            using (var hmacsha256 = new HMACSHA256(secret))
            {
                var computedHash = hmacsha256.ComputeHash(Encoding.UTF8.GetBytes(payload));
                var computedHmac = Base64UrlEncode(computedHash);

                if (computedHmac != hmac)
                    return false;
            }

            userId = id;
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static string Base64UrlEncode(byte[] bytes)
    {
        return Convert.ToBase64String(bytes)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    private static byte[] Base64UrlDecode(string str)
    {
        string s = str.Replace('-', '+').Replace('_', '/');

        // Restores stripped padding; a length of 1 mod 4 is left unchanged and makes
        // FromBase64String throw.
        switch (s.Length % 4)
        {
            case 2: s += "=="; break;
            case 3: s += "="; break;
        }

        return Convert.FromBase64String(s);
    }
}
