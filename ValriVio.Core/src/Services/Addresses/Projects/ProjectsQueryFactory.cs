/*
 * Builds the parameter sets for two project requests. One is a web-API call that names a server
 * function. The other is a multi-item database query that reads records and fields from a shared
 * replica file, filtered by project key.
 */
using MvvmCross;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API.Addresses.Queries;
using Newtonsoft.Json;

namespace ValriVio.Core.Services.Addresses.Projects
{
    [Preserve(AllMembers = true)]
    public class ProjectsQueryFactory : IProjectsQueryFactory
    {
        public SeldenorWebApiQuery GetProjectsWithDocpathsQuery()
        {
            return new SeldenorWebApiQuery
            {
                {"Action", "WebAPICALL"},
                {"sFunctionName", "PROJEKT_WITH_DOCPATH_EX"},
            };
        }

        public SeldenorDatabaseMultiItemQuery GetStandardPraQuery(string projectKey)
        {
            return new SeldenorDatabaseMultiItemQuery("GetRecordsAndFields")
            {
                {"Path", "'..NetDir/Replica/standard.pra'"},
                {"DBDoc", ".pro"},
                {"Access", "'Share'"},
                {"Where", "{\"PRJKEY\":" + JsonConvert.ToString(projectKey ?? string.Empty) + "}"}
            };
        }
    }
}
