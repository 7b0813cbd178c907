/*
 * Holds a country code and at most one application protocol, and forwards configuration reads and
 * writes to that protocol. GenerateAppProtocol has to succeed first, otherwise the config calls
 * return EcrNotInitialised. Only Euro50 is created; any other id, or an exception from its
 * constructor, gives NotSupportedEcrType with no protocol held. Dispose releases the protocol and
 * clears the country.
 */
using System;

namespace Telbetec.RalriNex
{
	internal sealed class CashRegister : IDisposable
	{
		public string CountryCode { get; private set; } = "";
		/// <summary>
		/// Call this before GenerateAppProtocol, because the protocol takes the country code when
		/// it is constructed. The code is stored uppercased.
		/// </summary>
		public void SetCountry(string f_CountryCode)
		{ CountryCode = f_CountryCode.ToUpper(); }


		//--------------------------------------------------
		//	Assosiate the class with ECR protocol
		//--------------------------------------------------
		private ApplicationProtocol m_AppProtocol;

		public eGRetVal GenerateAppProtocol(ProtocolUid f_AppProtocolID, string f_IdentName, out ApplicationProtocol f_AppProtocol)
		{
			m_AppProtocol = null;
			eGRetVal retVal = eGRetVal.NotSupportedEcrType;
			try
			{
				if (f_AppProtocolID == ProtocolUid.Euro50)
				{
					m_AppProtocol = new Euro50AppProtocol(CountryCode, f_IdentName);
					retVal = eGRetVal.AllOk;
				}
			}
			catch
			{
				m_AppProtocol = null;
				retVal = eGRetVal.NotSupportedEcrType;
			}
			// On failure the caller also receives null.
			f_AppProtocol = m_AppProtocol;
			return retVal;
		}


		//---------------
		//	Operating
		//---------------
		public eGRetVal GetConfigValue(string f_Name, out string f_Value)
		{
			f_Value = null;
			if (m_AppProtocol == null)
				return eGRetVal.EcrNotInitialised;

			return m_AppProtocol.GetConfigValue(f_Name, out f_Value);
		}
		public eGRetVal ResetConfigValues()
		{
			if (m_AppProtocol == null)
				return eGRetVal.EcrNotInitialised;

			// This will call 'SetConfigValue()'
			return m_AppProtocol.ResetConfigValues();
		}
		public eGRetVal SetConfigValue(string f_Name, string f_Value)
		{
			if (m_AppProtocol == null)
				return eGRetVal.EcrNotInitialised;

			return m_AppProtocol.SetConfigValue(f_Name, f_Value);
		}

		// Implements IDisposable.
		public void Dispose()
		{
			if (m_AppProtocol != null)
				m_AppProtocol.Dispose();
			m_AppProtocol = null;
			CountryCode = "";
		}
	}
}
