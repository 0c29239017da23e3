/*
 * Reads an authorization redirect URI's query string into an authorization code, or an error code
 * and description. Each property stays null when its key is absent.
 */
using System;

namespace SkyDrive
{
    public class AuthResult
    {
        public string AuthorizeCode { get; private set; }
        public string ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }

        public AuthResult(Uri resultUri)
        {
            // Only the query part is read; any fragment after '#' is not part of Uri.Query.
            string querystring = resultUri.Query.TrimStart('?');
            string[] querystrings = querystring.Split('&');
            string[] arrayTemp;
            foreach (string strTemp in querystrings)
            {
                arrayTemp = strTemp.Split('=');
                // Unknown keys are skipped. A repeated key overwrites the earlier value, so
                // "code=a&code=b" leaves "b".
                switch (arrayTemp[0])
                {
                    case "code":
                        this.AuthorizeCode = arrayTemp[1];
                        break;
                    case "error":
                        this.ErrorCode = arrayTemp[1];
                        break;
                    case "error_description":
                        // Only the description is unescaped, so AuthorizeCode and ErrorCode keep
                        // any percent-encoding as received.
                        this.ErrorDescription = Uri.UnescapeDataString(arrayTemp[1]);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
