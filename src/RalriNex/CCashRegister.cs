using System;

namespace Telbetec.RalriNex
{
	/// <summary>
	/// Holds at most one application protocol, created by GenerateAppProtocol; the config methods
	/// return EcrNotInitialised until one exists.
	/// </summary>
	internal class CCashRegister : IDisposable
	{
		/// <summary>
		/// CAppProtocol 
		/// </summary>
		private CAppProtocol m_AppProtocol;

		/// <summary>
		/// КОд на държава (ако е нужно). 
		/// </summary>
		private string m_Country;

        /// <summary>
        /// Sets the country code used for the application protocol
        /// </summary>
        /// <param name="f_CountryCode">Two-letter identifier.</param>
        public void SetCountry(string f_CountryCode)
        {
            // Stored upper-cased and passed to the protocol only when GenerateAppProtocol builds
            // it, so set the country first. A null code throws here.
            m_Country = f_CountryCode.ToUpper();
        }

        public eGRetVal GenerateAppProtocol(eProtocolUID f_AppProtocolID, string f_IdentName, out CAppProtocol f_AppProtocol)
        {
            // Cleared first so a failed or unsupported call leaves no earlier protocol behind.
            m_AppProtocol = null;
            eGRetVal lRetVal = eGRetVal.NotSupportedEcrType;

            try
            {
                // Only Euro50 is built; any other id returns NotSupportedEcrType with a null out
                // value.
                if (f_AppProtocolID == eProtocolUID.Euro50)
                {
                    m_AppProtocol = new CE50AppProtocol(m_Country, f_IdentName);
                    lRetVal = eGRetVal.AllOk;
                }
            }
            catch
            {
                // Any exception while constructing is reported as NotSupportedEcrType, the same as
                // an unsupported id.
                m_AppProtocol = null;
                lRetVal = eGRetVal.NotSupportedEcrType;
            }

            f_AppProtocol = m_AppProtocol;
            return lRetVal;
        }

        /// <summary>
        /// Returns a configuration value from the application protocol.
        /// </summary>
        /// <param name="f_Name">Name of the value</param>
        /// <param name="f_Value">Returned value</param>
        /// <returns>AllOk or error</returns>
        public eGRetVal GetConfigValue(string f_Name, out string f_Value)
        {
            f_Value = null;

            if (m_AppProtocol == null)
                return eGRetVal.EcrNotInitialised;

            return m_AppProtocol.GetConfigValue(f_Name, out f_Value);
        }

        /// <summary>
        /// Reset all configuration values.
        /// </summary>
        /// <returns>AllOk or error</returns>
        public eGRetVal ResetConfigValues()
        {
            if (m_AppProtocol == null)
                return eGRetVal.EcrNotInitialised;

            return m_AppProtocol.ResetConfigValues();
        }

        /// <summary>
        /// Sets a configuration value in the application protocol.
        /// </summary>
        /// <param name="f_Name">Name of the value.</param>
        /// <param name="f_Value">New value.</param>
        /// <returns>AllOk or error</returns>
        public eGRetVal SetConfigValue(string f_Name, string f_Value)
        {
            if (m_AppProtocol == null)
                return eGRetVal.EcrNotInitialised;

            return m_AppProtocol.SetConfigValue(f_Name, f_Value);
		}

		public void Dispose()
		{
			// Only drops the references. Afterwards the config methods return EcrNotInitialised
			// until GenerateAppProtocol runs again.
			m_AppProtocol = null;
			m_Country     = null;
		}
	}
}
