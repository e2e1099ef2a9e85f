/*
 * Loads projects from an XML string that carries an inline XSD schema ahead of the project
 * elements. Each load replaces the repository's contents and keeps the schema items that describe
 * a project's child elements. ParseXml must run before Schema is read, and Truncate clears both
 * the list and the schema. TryParseXml skips null or empty input instead of parsing it.
 */
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System;
using System.Linq;
using ValriVio.Core.Models.API.Addresses.Projects;
using System.Collections.Generic;
using MvvmCross;

namespace ValriVio.Core.Models.Repositories.Projects
{
	[Preserve(AllMembers = true)]
	public class ProjectsRepository : InMemoryRepository<ProjectModel>, IProjectsRepository
	{
		private XmlSchemaObjectCollection _schema;

		public XmlSchemaObjectCollection Schema
		{
			get
			{
				var result = _schema;

				if (result == null)
					throw new InvalidOperationException("Schema is not available until you call ParseXml");

				return result;
			}
		}

		public void ParseXml(string xmlData)
		{
			lock (Lock)
			{
				var document = XElement.Parse(xmlData);
				var serializer = new XmlSerializer(typeof(ProjectModel));

				var schemaSet = XmlSchema.Read(document.FirstNode.CreateReader(), null);
				// Walks a fixed shape: the schema's first element, then its complex type's choice,
				// whose first item is the project element.
				var schemaProject = (XmlSchemaElement) ((XmlSchemaChoice) ((XmlSchemaComplexType) ((XmlSchemaElement) schemaSet.Items[0]).SchemaType).Particle).Items[0];
				var schemaProjectSecondaryItems = ((XmlSchemaSequence) ((XmlSchemaComplexType) schemaProject.SchemaType).Particle).Items;

				var projects = document.Elements(schemaProject.Name)
					.Select(next => (ProjectModel) serializer.Deserialize(next.CreateReader()));

				// The projects query is lazy, so deserialisation of each element happens here
				// during AddRange, while the lock is still held.
				Container.Clear();
				Container.AddRange(projects);
				_schema = schemaProjectSecondaryItems;
			}
		}

		public override void Truncate()
		{
			lock (Lock)
			{
				_schema = null;
			}

			base.Truncate();
		}
	}

	[Preserve(AllMembers = true)]
	public static class ProjectsRepositoryExtensions
	{
		public static bool TryParseXml(this IProjectsRepository self,
		                               string xmlData)
		{
			if (string.IsNullOrEmpty(xmlData))
				return false;

			self.ParseXml(xmlData);
			return true;
		}
	}
}
