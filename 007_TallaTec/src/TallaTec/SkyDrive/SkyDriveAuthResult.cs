/*
 * Parses the query string of the OAuth callback URI into an authorization code, or an error code
 * and unescaped error description. Other keys are ignored, and properties that are not set stay
 * null.
 */
using System;

namespace TallaTec.SkyDrive
{
	public class SkyDriveAuthResult
	{
		public SkyDriveAuthResult(Uri resultUri)
		{
			string[] urlParameters = resultUri.Query.TrimStart('?').Split('&');
			foreach (string parameter in urlParameters)
			{
				string[] parameterData = parameter.Split('=');

				switch (parameterData[0])
				{
					case "code":
						AuthorizeCode = parameterData[1];
						break;
					case "error":
						ErrorCode = parameterData[1];
						break;
					case "error_description":
						ErrorDescription = Uri.UnescapeDataString(parameterData[1]);
						break;
				}
			}
		}

		public string AuthorizeCode { get; private set; }
		public string ErrorCode { get; private set; }
		public string ErrorDescription { get; private set; }
	}
}
