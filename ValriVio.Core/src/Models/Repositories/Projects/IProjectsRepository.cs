/*
 * A ProjectModel repository that also accepts raw XML text through ParseXml and exposes an XML
 * schema object collection.
 */
using ValriVio.Core.Models.API.Addresses.Projects;
using MvvmCross;
using System.Xml.Schema;

namespace ValriVio.Core.Models.Repositories.Projects
{
    [Preserve(AllMembers = true)]
    public interface IProjectsRepository : IRepository<ProjectModel>
    {
        XmlSchemaObjectCollection Schema { get; }

        void ParseXml(string xmlData);
    }
}
