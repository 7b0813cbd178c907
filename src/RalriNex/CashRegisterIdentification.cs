/*
 * Records the country and the type codes a device must report to be treated as this register type.
 * Create chooses the source: an "IdentString" capability gives one code and a country, "IdentName"
 * gives tab-separated codes with the supplied country, and otherwise identName alone is used.
 */
using System;
using System.Collections.Generic;

namespace Telbetec.RalriNex
{
	internal sealed class CashRegisterIdentification
	{
		public string Country { get; }
		public string PrimaryTypeCode { get; }
		private readonly IList<string> allCodesList;

		private CashRegisterIdentification(string country, params string[] typeCodesList)
		{
			Country = country;
			PrimaryTypeCode = typeCodesList[0];
			allCodesList = typeCodesList;
		}

		internal static CashRegisterIdentification Create(ICashRegList typesList, string identName, string country)
		{
			if (0 == typesList.GetValue("IdentString", out string identString))
			{
				// The format is code then country, so "X\tY" gives primary code X and country Y.
				string[] identList = identString.Split('\t');
				return new CashRegisterIdentification(identList[1], identList[0]);
			}
			if (0 == typesList.GetValue("IdentName", out string names))
				return new CashRegisterIdentification(country, names.Split('\t'));

			// Default 
			return new CashRegisterIdentification(country, identName);
		}
		internal bool IsMyType(IDeviceInfo deviceInfo)
		{
			// The country must match exactly, including case, and then any listed code matches,
			// not only the primary one.
			if (0 != String.Compare(deviceInfo.Country, Country, StringComparison.Ordinal))
				return false;
			return allCodesList.Contains(deviceInfo.EcrType);
		}
		public override string ToString()
		{ return PrimaryTypeCode + " " + Country; }
	}
}
