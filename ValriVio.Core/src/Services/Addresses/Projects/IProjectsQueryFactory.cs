/*
 * Builds the project queries: a web API query that takes no arguments, and a database multi-item
 * query that takes a project key.
 */
using MvvmCross;
using MvvmCross.Plugin;
using ValriVio.Core.Models.API.Addresses.Queries;
using System.Runtime.CompilerServices;

namespace ValriVio.Core.Services.Addresses.Projects
{
    [Preserve(AllMembers = true)]
    public interface IProjectsQueryFactory
    {
        SeldenorWebApiQuery GetProjectsWithDocpathsQuery();
        SeldenorDatabaseMultiItemQuery GetStandardPraQuery(string projectKey);
    }
}
