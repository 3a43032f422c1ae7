/*
 * Works out the per-user application data folder the program stores its files under, built from
 * the executing assembly's company and title attributes, and caches it after the first read.
 */
using System;
using System.IO;
using System.Reflection;

namespace NorreVio.Classes
{
	public class ApplicationInfo
	{
		#region Felder

		public const string PersonalNumberListFileName = "PersonalNumberList.xml";
		private static string cachedApplicationDataPath = null;
		public static string ApplicationDataPath
		{
			get
			{
				if (cachedApplicationDataPath == null)
					cachedApplicationDataPath = GetApplicationDataPath();
				return cachedApplicationDataPath;
			}
		}
		#endregion Felder

		#region Methoden

		private static string GetApplicationDataPath()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			AssemblyTitleAttribute application = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
			AssemblyCompanyAttribute firma = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));
			// For example, company "X" and title "Y" give ApplicationData\X\Y. Both attributes
			// must be present, because they are dereferenced without a check.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.None), firma.Company, application.Title);
		}

		#endregion Methoden
	}
}
