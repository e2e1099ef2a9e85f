/*
 * Builds new, empty Word, Excel and plain-text files entirely in memory and returns each as a byte
 * array with its file name inside an ApiClientResponse. The three public methods follow the same
 * path on a thread-pool task: check the name, append the extension, write the content into a
 * MemoryStream, then copy the stream's bytes into a LocalDocumentModel. The two Office formats
 * also stamp the package with the local creation time and the user's full name from the settings
 * adapter. A failure inside the try becomes an error response carrying the exception message
 * instead of a thrown exception.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;

using MvvmCross;

using Microsoft.Extensions.Logging;

using ValriVio.Core.Models.API;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Localization;
using ValriVio.Core.Adapters;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ValriVio.Core.Services.Documents
{
    /// <summary>
    /// Keeps every member from being stripped by the linker.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class DocumentGeneratorService : IDocumentGeneratorService
    {
        private const string EXTENSION_DOCX = ".docx";
        private const string EXTENSION_XLSX = ".xlsx";
        private const string EXTENSION_TXT = ".txt";
        /// <summary>
        /// Namespace URI written into the Word compatibility setting below.
        /// </summary>
        private const string WORD_DOCUMENT_SCHEMAS_URL = "http://schemas.microsoft.com/office/word";

        private readonly ILogger<DocumentGeneratorService> _logger;
        private readonly ISettingsAdapter _settingsAdapter;
        /// <summary>
        /// Resolves localized strings for the active locale; here it supplies only the default
        /// Excel sheet name.
        /// </summary>
        private readonly LocalizedResources _resources;

        public DocumentGeneratorService(ISettingsAdapter settingsAdapter, ILocaleAdapter localeAdapter, ILogger<DocumentGeneratorService> logger)
        {
            _settingsAdapter = settingsAdapter;
            _resources = new LocalizedResources(localeAdapter);

            _logger = logger;
        }

        /// <summary>
        /// The task's result holds either the generated .docx or the exception message; for the
        /// name "Report" the model is named "Report.docx".
        /// </summary>
        public Task<ApiClientResponse<ILocalDocumentModel, string>> GenerateNewWordDocumentAsync(string documentName)
        {
            return Task.Run(() =>
            {
                // The null check sits before the try, so a null name faults the returned task with
                // ArgumentNullException rather than producing an error response.
                if (documentName == null)
                    throw new ArgumentNullException(nameof(documentName));

                try
                {
                    /// Build a new document name
                    string fullDocumentName = documentName + EXTENSION_DOCX;

                    /// Generate a new Word document in memory with OpenXML
                    MemoryStream memoryStream = new MemoryStream();

                    /// Create a new document archive in memory
                    using (WordprocessingDocument document = WordprocessingDocument.Create(memoryStream, WordprocessingDocumentType.Document, autoSave: true))
                    {
                        /// Set some properties on the package
                        var properties = document.Package.PackageProperties;
                        // Local time of generation, not UTC.
                        properties.Created = DateTime.Now;

                        // Whatever the settings adapter reports is stored as the author, null or
                        // empty included.
                        properties.Creator = _settingsAdapter.UserFullName;

                        /// Generate the minimal body of a Word document
                        MainDocumentPart mainDocumentPart = document.AddMainDocumentPart();
                        // The main part holds only an empty Body, so the document has no text.
                        mainDocumentPart.Document = new Document(new Body());

                        DocumentSettingsPart settingsPart = mainDocumentPart.DocumentSettingsPart;
                        // A new settings part is added here in every case, replacing the value
                        // read on the previous line.
                        settingsPart = mainDocumentPart.AddNewPart<DocumentSettingsPart>();
                        if (settingsPart != null)
                        {
                            // The settings hold a single compatibility-mode entry with value 15
                            // under the Word schema URI.
                            settingsPart.Settings = new Settings(
                                new Compatibility(
                                    new CompatibilitySetting()
                                    {
                                        Name = CompatSettingNameValues.CompatibilityMode,
                                        Val = new StringValue("15"),
                                        Uri = new StringValue(WORD_DOCUMENT_SCHEMAS_URL)
                                    }
                                )
                            );
                            // Writes the settings XML into its part before the package is closed.
                            settingsPart.Settings.Save();
                        }

                        /// Close the archive
                        document.Close();
                    }

                    _logger.LogInformation(fullDocumentName + " was created");
                    // The bytes are read only after the using block has closed the package, so the
                    // stream holds the complete archive; MemoryStream.ToArray also works on a
                    // closed stream.
                    return new ApiClientResponse<ILocalDocumentModel, string>(new LocalDocumentModel(memoryStream.ToArray(), fullDocumentName));
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to generate a new Word document");
                    // The failure is logged and its message becomes the error side of the
                    // response.
                    return new ApiClientResponse<ILocalDocumentModel, string>(e.Message);
                }
            });
        }

        /// <summary>
        /// Same flow as the Word method, producing a workbook with one empty worksheet.
        /// </summary>
        public Task<ApiClientResponse<ILocalDocumentModel, string>> GenerateNewExcelDocumentAsync(string documentName)
        {
            return Task.Run(() =>
            {
                if (documentName == null)
                    throw new ArgumentNullException(nameof(documentName));

                try
                {
                    /// Build a new document name
                    string fullDocumentName = documentName + EXTENSION_XLSX;

                    /// Generate a new Excel document in memory with OpenXML
                    MemoryStream memoryStream = new MemoryStream();

                    /// Create a new document archive in memory
                    using (SpreadsheetDocument document = SpreadsheetDocument.Create(memoryStream, SpreadsheetDocumentType.Workbook))
                    {
                        /// Set some properties on the package
                        var properties = document.Package.PackageProperties;
                        properties.Created = DateTime.Now;

                        properties.Creator = _settingsAdapter.UserFullName;

                        /// Minimal Excel document content
                        /// https://docs.microsoft.com/en-us/office/open-xml/how-to-create-a-spreadsheet-document-by-providing-a-file-name
                        /// 
                        WorkbookPart workbookPart = document.AddWorkbookPart();
                        workbookPart.Workbook = new Workbook();

                        // The worksheet part is added under the workbook part and starts with an
                        // empty SheetData, meaning no rows.
                        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        worksheetPart.Worksheet = new Worksheet(new SheetData());

                        // The Sheets list is what names the worksheet inside the workbook; the
                        // part alone is not listed as a sheet.
                        Sheets sheets = document.WorkbookPart.Workbook.AppendChild(new Sheets());
                        // Id is the relationship id linking this entry to the worksheet part,
                        // SheetId 1 numbers it, and the name comes from the localized resources.
                        var sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet()
                        {
                            Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
                            SheetId = 1,
                            Name =  _resources["AddressesDocumentsPageLabelDefaultExcelSheet"]
                        };
                        sheets.Append(sheet);

                        // Writes the workbook XML, including the new Sheets entry, into its part.
                        workbookPart.Workbook.Save();

                        /// Close the archive
                        document.Close();
                    }

                    _logger.LogInformation(fullDocumentName + " was created");
                    return new ApiClientResponse<ILocalDocumentModel, string>(new LocalDocumentModel(memoryStream.ToArray(), fullDocumentName));
                }
                catch (Exception e)
                {
                    // Unlike the Word method, the failure here is not logged; only its message is
                    // returned.
                    return new ApiClientResponse<ILocalDocumentModel, string>(e.Message);
                }
            });
        }

        /// <summary>
        /// Produces a .txt file whose content is just a line terminator.
        /// </summary>
        public Task<ApiClientResponse<ILocalDocumentModel, string>> GenerateNewTextDocumentAsync(string documentName)
        {
            return Task.Run(() =>
            {
                if (documentName == null)
                    throw new ArgumentNullException(nameof(documentName));

                try
                {
                    /// Build a new document name
                    string fullDocumentName = documentName + EXTENSION_TXT;

                    /// Generate a new Text document in memory
                    MemoryStream memoryStream = new MemoryStream();
                    // UTF8Encoding's parameterless constructor emits no byte order mark, so the
                    // file starts directly with the text.
                    using (StreamWriter writer = new StreamWriter(memoryStream, new UTF8Encoding()))
                    {
                        // An empty line puts only Environment.NewLine into the stream: one byte on
                        // Unix (\n), two on Windows (\r\n).
                        writer.WriteLine(string.Empty);
                        // Closing the writer flushes its buffer and also closes memoryStream;
                        // ToArray below still reads a closed MemoryStream.
                        writer.Close();
                    }

                    _logger.LogInformation(fullDocumentName + " was created");
                    return new ApiClientResponse<ILocalDocumentModel, string>(new LocalDocumentModel(memoryStream.ToArray(), fullDocumentName));
                }
                catch (Exception e)
                {
                    return new ApiClientResponse<ILocalDocumentModel, string>(e.Message);
                }
            });
        }
    }
}
