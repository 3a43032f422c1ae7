/*
 * Generic OData collection wrapper: the odata.metadata string plus the 'value' array, deserialized
 * into Items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SharepointRESTAPI.JSON
{
	[DataContract]
	public class JSONCollectionBase<T> : JSONBase
	{

		[DataMember(Name = "odata.metadata")]
		public string odata_metadata{ get; set; }

		[DataMember(Name = "value")]
		public List<T> Items { get; set; }
	}
}
