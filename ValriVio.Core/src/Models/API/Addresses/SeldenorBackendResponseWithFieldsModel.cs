/*
 * Extends generic backend replies with server-supplied field metadata such as names, titles, types
 * and flags. The reflection helpers map a model property to a display title. They do this through
 * its JSON key against this field list, or through its XML element name against a schema's caption
 * attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using MvvmCross;
using Newtonsoft.Json;

namespace ValriVio.Core.Models.API.Addresses
{
	[Preserve(AllMembers = true)]
	public class SeldenorBackendResponseWithFieldsModel<TData> : SeldenorBackendGenericResponseModel<TData>
		where TData : class
	{
		/// <summary>
		/// The field entries describe the columns of Data, and GetJsonFieldTitle matches their Name
		/// against JSON keys.
		/// </summary>
		[JsonProperty("fields")]
		public IList<FieldModel> Fields { get; set; }
	}

	[Preserve(AllMembers = true)]
	public class FieldModel
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("size")]
		public int Size { get; set; }

		[JsonProperty("combo")]
		public bool Combo { get; set; }

		[JsonProperty("range")]
		public string Range { get; set; }

		[JsonProperty("required")]
		public bool Required { get; set; }

		[JsonProperty("readonly")]
		public bool Readonly { get; set; }
	}

	[Preserve(AllMembers = true)]
	public static class FieldModelHelperExtensions
	{
		/// <summary>
		/// A null property, an attribute count other than one, or no field with a matching name all
		/// give null. For example, Phone carries "PERS_TEL", so a field named "PERS_TEL" with title
		/// "T" gives "T". The fields list must not be null.
		/// </summary>
		public static string GetJsonFieldTitle(this System.Reflection.PropertyInfo property, IList<FieldModel> fields)
		{
			if (property != null)
			{
				// Passing true also searches inherited attributes, which matters for properties
				// declared on a base class.
				var jsonProperty = property.GetCustomAttributes(typeof(JsonPropertyAttribute), true);
				if (jsonProperty.Length == 1)
				{
					var jsonPropertyCast = (JsonPropertyAttribute) jsonProperty[0];
					var jsonPropertyName = jsonPropertyCast.PropertyName;

					var fieldTitle = fields.FirstOrDefault(next => next.Name == jsonPropertyName);
					if (fieldTitle != null)
					{
						return fieldTitle.Title;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// It returns null when either argument is null, when the XmlElement attribute is absent or
		/// repeated, or when no schema element has the name.
		/// </summary>
		public static string GetXmlAttributeTitle(this System.Reflection.PropertyInfo property, XmlSchemaObjectCollection schemaCollection)
		{
			if (property != null && schemaCollection != null)
			{
				var xmlAttribute = property.GetCustomAttributes(typeof(System.Xml.Serialization.XmlElementAttribute), true);
				if (xmlAttribute.Length == 1)
				{
					var xmlAttributeCast = (System.Xml.Serialization.XmlElementAttribute) xmlAttribute[0];
					var attributeName = xmlAttributeCast.ElementName;

					for (int i = 0; i < schemaCollection.Count; i++)
					{
						// Each item is cast to XmlSchemaElement, so the collection must hold only
						// elements or the cast throws.
						var schemaElement = (XmlSchemaElement) schemaCollection[i];

						// The first element with a matching name decides the result, and the loop
						// ends there even if no caption is found.
						if (schemaElement.Name == attributeName)
						{
							var attributes = schemaElement.UnhandledAttributes;
							if (attributes == null)
								return null;

							// The caption is found by the attribute's qualified name, prefix
							// included, so only "msdata:Caption" matches.
							var result = attributes.FirstOrDefault(next => next.Name == "msdata:Caption");
							return result?.Value;
						}
					}
				}
			}

			return null;
		}
	}
}
