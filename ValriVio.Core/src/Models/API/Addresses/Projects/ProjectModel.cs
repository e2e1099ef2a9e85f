/*
 * Maps a project record to both JSON and XML. It is read from JSON replies and serialized as XML
 * under the root element "Standard.pro". Most properties carry the same element name in both
 * forms, and those XmlElement names are what GetXmlAttributeTitle matches against schema elements
 * to find captions. Two properties take part only in the XML form.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses.Projects
{
	/// <summary>
	/// Serializable and XmlRoot are needed for XmlSerializer, and XmlRoot names the document's root
	/// element.
	/// </summary>
	[Serializable]
	[XmlRoot("Standard.pro")]
	[Preserve(AllMembers = true)]
	public class ProjectModel
	{
		#region Private

		[JsonProperty("AUFTR_NR")]
		[XmlElement("AUFTR_NR")]
		public long OrderNumber { get; set; }

		[JsonProperty("PRJDESCR")]
		[XmlElement("PRJDESCR")]
		public string ProjectDescription { get; set; }

		[JsonProperty("PRGTYP")]
		[XmlElement("PRGTYP")]
		public string ProjectType { get; set; }

		[JsonProperty("FILIAL_ID")]
		[XmlElement("FILIAL_ID")]
		public string FilialId { get; set; }

		[JsonProperty("PRJGROUP")]
		[XmlElement("PRJGROUP")]
		public string ProjectGroup { get; set; }

		[JsonProperty("PRJID")]
		[XmlElement("PRJID")]
		public string ProjectId { get; set; }

		[JsonProperty("PRJNAME")]
		[XmlElement("PRJNAME")]
		public string ProjectName { get; set; }

		[JsonProperty("P_SACHB")]
		[XmlElement("P_SACHB")]
		public string OfficialInCharge { get; set; }

		[JsonProperty("KST")]
		[XmlElement("KST")]
		public long KCarrierNumber { get; set; }

		/// <summary>
		/// Unlike Birthday on the person model, the build dates have no date converter, so they use
		/// the serializer's default date handling.
		/// </summary>
		[JsonProperty("BAUBEGINN")]
		[XmlElement("BAUBEGINN")]
		public DateTime? BuildingStart { get; set; }

		[JsonProperty("BAUENDE")]
		[XmlElement("BAUENDE")]
		public DateTime? BuildingEnd { get; set; }

		[JsonProperty("P_VEXE")]
		[XmlElement("P_VEXE")]
		public string ConstructionHead { get; set; }

		[JsonProperty("P_VERANTW")]
		[XmlElement("P_VERANTW")]
		public string Responsible { get; set; }

		[JsonProperty("P_STV")]
		[XmlElement("P_STV")]
		public string Delegate { get; set; }

		[JsonProperty("P_VDEV")]
		[XmlElement("P_VDEV")]
		public string Polisher { get; set; }

		/// <summary>
		/// The status flags are plain bools, so a key missing from the JSON leaves the flag false.
		/// </summary>
		[JsonProperty("ST_END")]
		[XmlElement("ST_END")]
		public bool IsDone { get; set; }

		[JsonProperty("ST_ARCHIV")]
		[XmlElement("ST_ARCHIV")]
		public bool IsArchived { get; set; }

		[JsonProperty("PRJKEY")]
		[XmlElement("PRJKEY")]
		public string ProjectKey { get; set; }

		[JsonProperty("ST_EXCLUDE")]
		[XmlElement("ST_EXCLUDE")]
		public bool Exclude { get; set; }

		[JsonProperty("ST_LEADER")]
		[XmlElement("ST_LEADER")]
		public bool Leader { get; set; }

		[JsonProperty("ST_DEVIS")]
		[XmlElement("ST_DEVIS")]
		public bool IsInSpecification { get; set; }

		[JsonProperty("ST_OFFER")]
		[XmlElement("ST_OFFER")]
		public bool IsOffered { get; set; }

		[JsonProperty("ABSAGE")]
		[XmlElement("ABSAGE")]
		public bool IsDenied { get; set; }

		[JsonProperty("ST_EXEC")]
		[XmlElement("ST_EXEC")]
		public bool IsInProgress { get; set; }

		[JsonProperty("PRJ_STR")]
		[XmlElement("PRJ_STR")]
		public string Street { get; set; }

		[JsonProperty("PRJ_PLZ")]
		[XmlElement("PRJ_PLZ")]
		public string ZipCode { get; set; }

		[JsonProperty("PRJ_ORT")]
		[XmlElement("PRJ_ORT")]
		public string Place { get; set; }

		/// <summary>
		/// JsonIgnore keeps the type code and document path out of JSON, so they are filled or
		/// written only through XML.
		/// </summary>
		[JsonIgnore]
		[XmlElement("PRGTYP_CODE")]
		public long ProjectTypeCode { get; set; }

		[JsonIgnore]
		[XmlElement("PRJDOCPATH")]
		public string ProjectDocPath { get; set; }

		#endregion
	}
}
