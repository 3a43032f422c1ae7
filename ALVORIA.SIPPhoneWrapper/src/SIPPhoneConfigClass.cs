/*
 * Holds the SIP phone plug-in's settings as string properties and reads and writes them as values
 * under a current-user registry key. The key path comes from the call controller reached through
 * the wrapper, so the wrapper must be set before loading or saving. LoadConfigFromRegistry fills
 * every setting with a stored value or a default. SaveConfigToRegistry writes them back under the
 * same value names.
 */
namespace ALVORIA.SIPPhoneWrapper
{
	using Microsoft.Win32;
	using ALVORIA.PluginInterfaces.Interfaces;
	using System;

	internal class SIPPhoneConfigClass: System.Object
	{

		#region MemberVariables
		/// <summary>
		/// Set by the one-argument constructor or the property; the parameterless constructor
		/// leaves it null.
		/// </summary>
		private SIPPhoneWrapper _iSIPPhoneluginInterface;

		public SIPPhoneConfigClass()
		{

		}
		public SIPPhoneConfigClass(SIPPhoneWrapper wrapper)
		{
			SipPhonePluginIterfaceProp = wrapper;
		}
		public SIPPhoneWrapper SipPhonePluginIterfaceProp
		{
			get
			{
				return _iSIPPhoneluginInterface;
			}
			set
			{
				_iSIPPhoneluginInterface = value;
			}
		}
		/// <summary>
		/// Passes through to the wrapper and throws if the wrapper is null; Load and Save catch
		/// that, so nothing is read or written.
		/// </summary>
		public IKDTeleHandler CallController
		{
			get
			{
				return SipPhonePluginIterfaceProp.CallController;
			}
		}
		#endregion MemberVariables

		#region Settings
		public string ActionURLPort { get; set; }
		public string SIPPhoneIP { get; set; }
		public string SIPPhoneUsername { get; set; }
		public string SIPPhonePassword { get; set; }
		public string SIPPhoneMAC { get; set; }
		public string SIPPhoneVersion { get; set; }
		public string SIPPhoneManufacturer { get; set; }
		public string SIPPhoneActionURIFormat { get; set; }
		public string SIPPhoneActionURIFormatCallNumber { get; set; }
		public string SIPPhoneActionURIFormatAnswer { get; set; }
		public string SIPPhoneActionURIFormatHangup { get; set; }
		public string SIPPhoneConfirmationKey { get; set; }
		public string SIPPhoneEndKey { get; set; }
		public string SIPPhoneAnswerKey { get; set; }
		/// <summary>
		/// The address the plug-in listens on for the phone's calls; empty: this computer's first
		/// IPv4 address.
		/// </summary>
		public string SIPPhoneListenIP { get; set; }
		#endregion Settings 

		#region Load/Save

		/// <summary>
		/// If the key is missing, the properties keep their prior values, which are null on a new
		/// instance. Any value read is turned into text with ToString, so a numeric registry value
		/// loads as its decimal text.
		/// </summary>
		internal void LoadConfigFromRegistry()
		{
			/* Load settings from registry */
			try
			{
				RegistryKey rk;
				rk = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot());
				if (rk != null)
				{
					// The stored value name carries a SIPPhone prefix the property lacks, and Save
					// writes the same name.
					ActionURLPort = rk.GetValue("SIPPhoneActionURLPort", "2068").ToString();
					SIPPhoneIP = rk.GetValue("SIPPhoneIP", "x.x.x.x").ToString();
					SIPPhoneUsername = rk.GetValue("SIPPhoneUsername", "").ToString();
					SIPPhonePassword = rk.GetValue("SIPPhonePassword", "").ToString();
					SIPPhoneMAC = rk.GetValue("SIPPhoneMAC", "").ToString();
					SIPPhoneManufacturer = rk.GetValue("SIPPhoneManufacturer", "").ToString();
					SIPPhoneVersion = rk.GetValue("SIPPhoneVersion", "").ToString();
					SIPPhoneActionURIFormat = rk.GetValue("SIPPhoneActionURIFormat", "http://[IP]/servlet?key=[KEY]&@[USER]:[PASS]").ToString();
					// The value name "Callout" pairs with the CallNumber property.
					// SaveConfigToRegistry uses the same name.
					SIPPhoneActionURIFormatCallNumber = rk.GetValue("SIPPhoneActionURIFormatCallout", "http://[IP]/servlet?key=[KEY]&@[USER]:[PASS]").ToString();
					SIPPhoneActionURIFormatAnswer = rk.GetValue("SIPPhoneActionURIFormatAnswer", "http://[IP]/servlet?key=[KEY]&@[USER]:[PASS]").ToString();
					SIPPhoneActionURIFormatHangup = rk.GetValue("SIPPhoneActionURIFormatHangup", "http://[IP]/servlet?key=[KEY]&@[USER]:[PASS]").ToString();
					SIPPhoneAnswerKey = rk.GetValue("SIPPhoneAnswerKey", "ANSWER").ToString();
					SIPPhoneConfirmationKey = rk.GetValue("SIPPhoneConfirmationKey", "OK").ToString();
					SIPPhoneEndKey = rk.GetValue("SIPPhoneEndKey", "X").ToString();
					SIPPhoneListenIP = rk.GetValue("SIPPhoneListenIP", "").ToString();
				}
			}
			catch
			{
				/* Something didn't work but not a problem */
			}
		}
		/// <summary>
		/// OpenSubKey does not create the key, so a missing key saves nothing.
		/// </summary>
		internal void SaveConfigToRegistry()
		{
			try
			{
				RegistryKey rk;
				rk = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot(), true);
				if (rk != null)
				{
					// Each string is written as a registry string value. A null property makes
					// SetValue throw. The catch then ends the save, and the values written before
					// it stay.
					rk.SetValue("SIPPhoneActionURLPort", ActionURLPort);
					rk.SetValue("SIPPhoneIP", SIPPhoneIP);
					rk.SetValue("SIPPhoneUsername", SIPPhoneUsername);
					rk.SetValue("SIPPhonePassword", SIPPhonePassword);
					rk.SetValue("SIPPhoneMAC", SIPPhoneMAC);
					rk.SetValue("SIPPhoneManufacturer", SIPPhoneManufacturer);
					rk.SetValue("SIPPhoneVersion", SIPPhoneVersion);
					rk.SetValue("SIPPhoneActionURIFormat", SIPPhoneActionURIFormat);
					rk.SetValue("SIPPhoneActionURIFormatCallout", SIPPhoneActionURIFormatCallNumber);
					rk.SetValue("SIPPhoneActionURIFormatAnswer", SIPPhoneActionURIFormatAnswer);
					rk.SetValue("SIPPhoneActionURIFormatHangup", SIPPhoneActionURIFormatHangup);
					rk.SetValue("SIPPhoneAnswerKey", SIPPhoneAnswerKey);
					rk.SetValue("SIPPhoneConfirmationKey", SIPPhoneConfirmationKey);
					rk.SetValue("SIPPhoneEndKey", SIPPhoneEndKey);
					rk.SetValue("SIPPhoneListenIP", SIPPhoneListenIP);
				}
			}
			catch (Exception )
			{
				
			}
		}
		#endregion Load/Save
	}
}
