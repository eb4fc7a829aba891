/*
 * Builds six string items, each from a two-entry dictionary whose keys come from
 * AssemblySite.RebuildVector and whose values are Base64-decoded by StringUti.DecodeBase64, and
 * exposes each through a read-only property. Creating LanguageClassCommon creates its GeneralClass
 * at once, so all six items are decoded then. Which entry a property returns is left to
 * StringItem.ToString.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Resources;

namespace TeltaZo.Resources
{
	public class LanguageClassCommon
	{
		/// <summary>
		/// Built in a field initializer, so it exists as soon as its parent does.
		/// </summary>
		public GeneralClass General = new GeneralClass();

		public class GeneralClass
		{
			/// <summary>
			/// All six items use the same two keys, from RebuildVector 23875 and 25366. Only the
			/// value numbers differ between items.
			/// </summary>
			LocalizedStrings.StringItem mYears = new LocalizedStrings.StringItem(new Dictionary<string, string>() { {BelleLio.AssemblySite.RebuildVector(23875), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25349)) }, {BelleLio.AssemblySite.RebuildVector(25366), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25371)) } });
			LocalizedStrings.StringItem mMonths = new LocalizedStrings.StringItem(new Dictionary<string, string>() { {BelleLio.AssemblySite.RebuildVector(23875), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25388)) }, {BelleLio.AssemblySite.RebuildVector(25366), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25405)) } });
			LocalizedStrings.StringItem mDays = new LocalizedStrings.StringItem(new Dictionary<string, string>() { {BelleLio.AssemblySite.RebuildVector(23875), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25422)) }, {BelleLio.AssemblySite.RebuildVector(25366), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25439)) } });
			LocalizedStrings.StringItem mHours = new LocalizedStrings.StringItem(new Dictionary<string, string>() { {BelleLio.AssemblySite.RebuildVector(23875), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25456)) }, {BelleLio.AssemblySite.RebuildVector(25366), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25473)) } });
			LocalizedStrings.StringItem mMinutes = new LocalizedStrings.StringItem(new Dictionary<string, string>() { {BelleLio.AssemblySite.RebuildVector(23875), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25482)) }, {BelleLio.AssemblySite.RebuildVector(25366), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25507)) } });
			LocalizedStrings.StringItem mSeconds = new LocalizedStrings.StringItem(new Dictionary<string, string>() { {BelleLio.AssemblySite.RebuildVector(23875), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25524)) }, {BelleLio.AssemblySite.RebuildVector(25366), StringUti.DecodeBase64(BelleLio.AssemblySite.RebuildVector(25549)) } });

			/// <summary>
			/// There is no caching here: each read calls ToString on the item again, so the text
			/// follows whatever StringItem picks at that moment.
			/// </summary>
			public string Years
			{
				get
				{
					return mYears.ToString();
				}
			}

			public string Months
			{
				get
				{
					return mMonths.ToString();
				}
			}

			public string Days
			{
				get
				{
					return mDays.ToString();
				}
			}

			public string Hours
			{
				get
				{
					return mHours.ToString();
				}
			}

			public string Minutes
			{
				get
				{
					return mMinutes.ToString();
				}
			}

			public string Seconds
			{
				get
				{
					// Works like the five getters above it, reading the last of the six items.
					return mSeconds.ToString();
				}
			}
		}
	}
}
