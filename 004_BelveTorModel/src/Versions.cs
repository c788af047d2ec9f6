/*
 * Holds the application's version, build and supported protocol ranges, and converts between
 * version parts and a display string. Format picks the layout from the release type, Parse splits
 * such a string back into version, release type and build number, and Reformat runs one after the
 * other to normalize a stored string.
 */
using System;
using System.Text.RegularExpressions;

namespace BelveTor.Model
{
	public class Versions
	{
		public static readonly string BUILD_NUMBER = "00053";
		public static readonly string APPLICATION_VERSION = "2.1.1";				//This is the current software version
		public static readonly int VEFirmwareProtocolMinimum = 100;				//This is the minimum protocol supported for VE
		public static readonly int VEFirmwareProtocolMaximum = 126;				//This is the maximum protocol supported for VE
		public static readonly int iVuFirmwareProtocolMinimum = 1;				//This is the minimum protocol supported for iVu
		public static readonly int iVuFirmwareProtocolMaximum = 2;					//This is the maximum protocol supported for iVu
		public static readonly String RELEASE_TYPE = "RELEASE";
		public static readonly String RELEASE_LABEL = "2021R1A";

		public static readonly int FirmwareUpdateManifestVersionMinimum = 1;
		public static readonly int FirmwareUpdateManifestVersionMaximum = 1;

		/// <summary>
		/// The prefix checks ignore case but the original releaseType text is output: "RELEASE"
		/// gives "2.1.1", "eng" gives "2.1.1.eng (00053)", "BETA" gives "2.1.1.BETA", and null or
		/// "" gives "2.1.1".
		/// </summary>
		public static string Format(string version, string releaseType, string buildNumber)
		{
			string formattedVersion = "";
			if (releaseType != null)
			{
				formattedVersion = releaseType.ToUpperInvariant();
			}
			if (formattedVersion.StartsWith("RELEASE"))
			{
				return version;
			}
			else if (formattedVersion.StartsWith("ENG") || formattedVersion.StartsWith("ALPHA"))
			{
				return String.Format("{0}.{1} ({2})", version, releaseType, buildNumber);
			}
			else if (formattedVersion.Length == 0)
			{
				return version;
			}
			else
			{
				return String.Format("{0}.{1}", version, releaseType);
			}

		}

		public static string GetFormatted()
		{
			return Format(APPLICATION_VERSION, RELEASE_TYPE, BUILD_NUMBER);
		}

		public static void Parse(string formattedString, out string version, out string releaseType, out string buildNumber)
		{
			version = "";
			releaseType = "";
			buildNumber = "";
			if (formattedString == null)
				return;
			// Splits off a trailing build in parentheses, e.g. "2.1.1.ENG (00053)" gives
			// "2.1.1.ENG" and build "00053".
			Match match = Regex.Match(formattedString, @"^(.*) \((.*)\)$");
			if (match.Success)
			{
				formattedString = match.Groups[1].Value;
				buildNumber = match.Groups[2].Value;
			}
			// With more than three dot parts, the first three form the version and the fourth is
			// the release type; any fifth part is dropped, and "2.1.1" alone stays whole with an
			// empty release type.
			string[] tmp = formattedString.Split('.');
			if (tmp.Length > 3)
			{
				formattedString = String.Join(".", new string[] { tmp[0], tmp[1], tmp[2] });
				releaseType = tmp[3];
			}
			version = formattedString;
		}

		/// <summary>
		/// The build number only survives for ENG or ALPHA types, e.g. "2.1.1.RC (7)" comes back as
		/// "2.1.1.RC".
		/// </summary>
		public static string Reformat(string originalFormattedString)
		{
			string version;
			string releaseType;
			string buildNumber;
			Parse(originalFormattedString, out version, out releaseType, out buildNumber);
			return Format(version, releaseType, buildNumber);
		}
	}
}
