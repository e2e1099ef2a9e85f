/*
 * Describes dialog layouts returned by the backend, in two shapes. A tabbed layout holds a list of
 * tabs, each with a title and one dialog, while a single layout holds one dialog directly. Either
 * way the dialog names its table, access and dbdoc, lists FieldModel metadata, and carries rows
 * typed as TData, which must be a reference type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MvvmCross;
using ValriVio.Core.Models.API.Addresses;

namespace ValriVio.Core.Models.API
{
	[Preserve(AllMembers = true)]
	public class DialogTabbedLayoutResponseModel<TData> : SeldenorBackendResponseModel where TData : class
    {
		[JsonProperty("title")]
		public string Title { get; set; }
        [JsonProperty("type")]
        public string Type { get; set;  }
		[JsonProperty("tabs")]
		public IList<TabModel<TData>> Tabs { get; set; }
    }

	[Preserve(AllMembers = true)]
	public class DialogSingleLayoutResponseModel<TData> : SeldenorBackendResponseModel where TData : class
	{
		[JsonProperty("title")]
		public string Title { get; set; }
		[JsonProperty("type")]
		public string Type { get; set; }
		[JsonProperty("dialog")]
		public TabDialogModel<TData> Dialog { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class TabModel<TData> where TData : class
    {
		[JsonProperty("tabtitle")]
        public string TabTitle { get; set; }
		[JsonProperty("dialog")]
		public TabDialogModel<TData> Dialog { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class TabDialogModel<TData> where TData : class
    {
		[JsonProperty("table")]
        public string Table { get; set; }
		[JsonProperty("access")]
        public string Access { get; set; }
		[JsonProperty("dbdoc")]
        public string DbDoc { get; set; }
		/// <summary>
		/// This field list is the one that GetAddressDetailFieldTitle takes to look up titles.
		/// </summary>
		[JsonProperty("fields")]
		public IList<FieldModel> Fields { get; set; }
		/// <summary>
		/// Each row deserializes into a TData, so the JSON keys on TData must match the keys of the
		/// rows.
		/// </summary>
		[JsonProperty("data")]
		public IList<TData> Data { get; set; }
	}
}
