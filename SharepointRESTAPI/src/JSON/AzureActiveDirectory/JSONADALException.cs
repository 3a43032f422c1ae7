/*
 * Data contract for an Azure AD error response; the explicit string cast parses JSON into it and
 * returns null on any parse failure instead of throwing.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON.AzureActiveDirectory
{
	[DataContract]
	class JSONADALException : JSONBase
	{
		public JSONADALException() { }

		[DataMember]
		public string error { get; set; }

		[DataMember]
		public string error_description { get; set; }

		[DataMember]
		public List<int> error_codes { get; set; }

		[DataMember]
		public string timestamp { get; set; }

		[DataMember]
		public string trace_id { get; set; }

		[DataMember]
		public string correlation_id { get; set; }

		[DataMember]
		public string suberror { get; set; }

		public static explicit operator JSONADALException(string inJson)
		{
			try
			{
				return JSONSerializer<JSONADALException>.FromJson(inJson);
			}
			catch
			{ 
				// Callers must therefore check the result of the cast for null.
				return null; 
			}
		}
	}
}
