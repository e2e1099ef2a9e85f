/*
 * Tests how ProjectsRepository.TryParseXml reads a DataSet XML string that carries its inline
 * schema. A successful parse replaces every stored project and exposes the schema for column
 * captions. DataSetXml builds that string from a DataTable, and Parsed wraps it and asserts that
 * the parse succeeded. The tests check that a second parse replaces the rows, that field titles
 * come from column captions, and that empty or broken input leaves the earlier projects in place.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.Repositories.Projects;
using Xunit;

namespace ValriVio.Tests;

public class ProjectsXmlTests
{
    // PROJEKT_WITH_DOCPATH_EX's strData: a DataSet written with its inline schema.
    private static string DataSetXml(params string[] keys)
    {
        // The table name "Standard.pro" is the same element name used in the broken-XML theory
        // cases below.
        var table = new DataTable("Standard.pro");
        table.Columns.Add("PRJKEY");
        table.Columns.Add("PRJNAME").Caption = "Projektname";
        table.Columns.Add("BAUBEGINN", typeof(DateTime)).Caption = "Baubeginn";
        table.Columns.Add("ST_ARCHIV", typeof(bool));
        table.Columns.Add("PRJDOCPATH");
        foreach (var key in keys)
        {
            // Any row whose key equals keys[0] gets a start date and ST_ARCHIV true; the other
            // rows get DBNull and false. For "P-1", "P-22" this gives a date then null, and true
            // then false.
            var first = key == keys[0];
            table.Rows.Add(key, key, first ? new DateTime(2024, 5, 1) : DBNull.Value, first, $@"projekte\{key}\");
        }
        var writer = new StringWriter();
        // WriteSchema embeds the column types and captions, which the repository's Schema and
        // GetProjectDetailsFieldTitle read back.
        new DataSet { Tables = { table } }.WriteXml(writer, XmlWriteMode.WriteSchema);
        return writer.ToString();
    }

    private static ProjectsRepository Parsed(params string[] keys)
    {
        var repository = new ProjectsRepository();
        Assert.True(repository.TryParseXml(DataSetXml(keys)));
        return repository;
    }

    [Fact]
    public void RowsReplaceTheRepositoryContent()
    {
        var repository = Parsed("P-0");
        // This second parse must drop "P-0" entirely, not append to it.
        Assert.True(repository.TryParseXml(DataSetXml("P-1", "P-22")));

        var p = repository.GetAll().ToList();
        Assert.Equal(new[] { "P-1", "P-22" }, p.Select(x => x.ProjectKey));
        Assert.Equal(new[] { @"projekte\P-1\", @"projekte\P-22\" }, p.Select(x => x.ProjectDocPath));
        // Only the date part is compared, so the time of day the parser gives BuildingStart does
        // not matter.
        Assert.Equal(new DateTime?[] { new DateTime(2024, 5, 1), null }, p.Select(x => x.BuildingStart?.Date));
        Assert.Equal(new[] { true, false }, p.Select(x => x.IsArchived));
    }

    [Fact]
    public void SchemaGivesColumnCaptionsOrNull()
    {
        var schema = Parsed("P-1").Schema;
        Assert.Equal("Projektname", nameof(ProjectModel.ProjectName).GetProjectDetailsFieldTitle(schema));
        Assert.Equal("Baubeginn", nameof(ProjectModel.BuildingStart).GetProjectDetailsFieldTitle(schema));
        // No caption, or no such column: the caller shows its own label.
        Assert.Null(nameof(ProjectModel.ProjectDocPath).GetProjectDetailsFieldTitle(schema));
        Assert.Null(nameof(ProjectModel.OfficialInCharge).GetProjectDetailsFieldTitle(schema));
    }

    [Fact]
    public void EmptyDataIsNotParsed()
    {
        var repository = Parsed("P-1");
        // Empty input returns false instead of throwing, and the single project parsed before is
        // still counted.
        Assert.False(repository.TryParseXml(""));
        Assert.Equal(1, repository.Count());
    }

    [Theory]
    [InlineData("<NewDataSet><Standard.pro>")]
    [InlineData("<NewDataSet><Standard.pro/></NewDataSet>")]
    public void BadXmlThrowsAndKeepsTheProjects(string xml)
    {
        var repository = Parsed("P-1");
        // Unlike empty input, an unclosed document and one with an empty table element and no
        // schema must throw, and afterward the one earlier project is still the only one.
        Assert.ThrowsAny<Exception>(() => repository.TryParseXml(xml));
        Assert.Equal("P-1", repository.GetAll().Single().ProjectKey);
    }
}
