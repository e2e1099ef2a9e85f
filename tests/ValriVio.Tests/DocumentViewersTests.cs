/*
 * Drives a simulated device through one address's document list and checks what each viewer does:
 * the drawing page for images, the PDF viewer, the e-mail viewer, outside apps for other files,
 * and sharing. Every test starts from OpenDocuments, which signs in, walks to the list and waits
 * for a known file. Outcomes are read from three places: the text screen the device returns, the
 * intents it records, and the backend folder that uploads land in. Image checks decode the picture
 * before and after saving and compare boxes of pixels.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests;

/// <summary>The editor and viewers the documents of Muster Bau AG open in, and sharing from them.</summary>
public class DocumentViewersTests
{
    /// <summary>
    /// Listed is both the file awaited as proof that the list has loaded and the file that
    /// OtherFile opens through the provider.
    /// </summary>
    const string Listed = "Werkvertrag.docx", Pdf = "Offerte 2024-031.pdf", Eml = "Anfrage Fenster.eml";
    /// <summary>
    /// Prefix of the view and share intents that point into the app's own file provider; tests
    /// append a percent-encoded path to it.
    /// </summary>
    const string FileProvider = "VIEW content://ch.seldenor.valrivioapp.fileprovider/files/";

    /// <summary>
    /// Each step waits for text that only appears once the previous tap took effect, so no tap
    /// lands on the page before; the caller owns the returned session and disposes it.
    /// </summary>
    static DeviceSession OpenDocuments()
    {
        var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
        device.Start();
        Do(device, "tap Addresses", "Muster Bau AG");
        Do(device, "tap Muster Bau AG", "icon f07c");
        Do(device, "tap icon f07c", Listed);
        return device;
    }

    /// <summary>
    /// Sends one command and blocks until the screen shows the given text, returning that screen so
    /// the caller can assert on it.
    /// </summary>
    static string Do(DeviceSession device, string line, string shown)
    {
        device.Send(line);
        return device.Wait(shown);
    }

    /// <summary>
    /// Backend copy of address 1001's folder, where seeded files are read and uploads are expected.
    /// </summary>
    static string Backend(DeviceSession device, string name) => Path.Combine(device.BackendFolder, "domains/MUSTERBAU/documents/adressen/1001", name);

    /// <summary>Percent of the pixels in the box that differ clearly.</summary>
    static double Changed(SKBitmap a, SKBitmap b, int x0, int y0, int w, int h) =>
        100.0 * (from x in Enumerable.Range(x0, w) from y in Enumerable.Range(y0, h) let p = a.GetPixel(x, y) let q = b.GetPixel(x, y)
                 where Math.Abs(p.Red - q.Red) + Math.Abs(p.Green - q.Green) + Math.Abs(p.Blue - q.Blue) > 90 select x).Count() / (w * h);

    /// <summary>
    /// Builds a 13-point drag: x steps by 20 from x0, so ZigZag(560, 560, 1290) spans x 560 to 800,
    /// and y alternates starting with y0 on even points, so the path starts and ends on y0.
    /// </summary>
    static string ZigZag(int x0, int y0, int y1) =>
        "draw drawingView " + string.Join(" ", Enumerable.Range(0, 13).Select(i => (x0 + 20 * i) + "," + (i % 2 == 0 ? y0 : y1)));

    /// <summary>The first and last rows of the band of columns with a clearly changed pixel.</summary>
    static (int First, int Last) Rows(SKBitmap a, SKBitmap b, int x0, int w)
    {
        // Each row is tested as a one-pixel-high box, so a row counts if any pixel in the band
        // changed clearly; a band with no change at all gives (-1, -1).
        var rows = Enumerable.Range(0, a.Height).Where(y => Changed(a, b, x0, y, w, 1) > 0).ToList();
        return rows.Count == 0 ? (-1, -1) : (rows.First(), rows.Last());
    }

    [Fact]
    public void Image_ClosedUnchangedUploadsNothing_AnnotatedUploadsTheStrokesWhereDrawn()
    {
        using var device = OpenDocuments();
        var jpeg = Backend(device, "Baustelle Seewil.jpg");
        var seed = File.ReadAllBytes(jpeg);
        // Opening and then leaving with icon f00d must leave the JPEG byte-for-byte as seeded.
        Do(device, "tap Baustelle Seewil.jpg", "modal: DrawingPage");
        Do(device, "tap icon f00d", Listed);
        Assert.Equal(seed, File.ReadAllBytes(jpeg));

        // The 200 x 150 picture fills the view's 1080 px width: 810 px high from row 519 of its 1848, 5.4 px a pixel.
        Do(device, "tap Baustelle Seewil.jpg", "modal: DrawingPage");
        // The first zigzag is followed by f0e2 and is checked below as undone; the strokes at x
        // 820 lie wholly above and below the picture, and the text box reads Kontrolle; nothing is
        // uploaded until the f0c7 tap.
        foreach (var line in new[] { "tap icon f30c", "answer Freehand", "tap icon f0c8", "answer Blue", ZigZag(160, 600, 1000), "tap icon f0e2",
            ZigZag(560, 560, 1290), "draw drawingView 560,560 760,560", "tap icon f0e2", ZigZag(820, 100, 450), ZigZag(820, 1400, 1800), "tap icon f1fc", "answer Text", "draw drawingView 200,1150 500,1150",
            "tap icon f11c", "answer-text Kontrolle" })
            device.Send(line);
        // The backend file is read only after the list is back, so the upload has finished.
        Do(device, "tap icon f0c7", Listed);

        using var before = SKBitmap.Decode(seed);
        using var after = SKBitmap.Decode(File.ReadAllBytes(jpeg));
        // The kept stroke, view rows 560-1290, dragged aside and put back by undo, is in picture rows 8-143; those above and below the picture are not in it.
        var (first, last) = Rows(before, after, 104, 44);
        Assert.InRange(first, 5, 11);
        Assert.InRange(last, 138, 144);
        // Box rows 10 to 139 hold 5720 pixels, so more than 1144 of them must differ.
        Assert.True(Changed(before, after, 104, 10, 44, 130) > 20, "the stroke is missing");
        // The first zigzag, view x 160 to 400 and rows 600 to 1000, maps to picture columns 30 to
        // 73 and rows 15 to 88.
        Assert.True(Changed(before, after, 30, 15, 44, 74) < 2, "the undone stroke is there");
        // Columns 153 to 199 are where the strokes drawn at view x 820 to 1060 would fall.
        Assert.Equal((-1, -1), Rows(before, after, 153, 47));
        // The text line drawn from view x 200 to 500 at row 1150 maps to columns 37 to 92 near
        // picture row 117.
        Assert.True(Changed(before, after, 37, 105, 56, 20) > 5, "the text is missing");
    }

    [Fact]
    public void Pdf_DismissedUploadsNothing_SavedUploads()
    {
        using var device = OpenDocuments();
        var pdf = Backend(device, Pdf);
        var written = File.GetLastWriteTimeUtc(pdf);
        var screen = Do(device, "tap " + Pdf, "modal: SyncfusionPdfPage");
        // The viewer reports the byte count it loaded, so matching the backend file's length ties
        // the shown document to that file.
        Assert.Contains("PdfViewer \"pdfViewerControl\" document of " + new FileInfo(pdf).Length + " bytes", screen);
        Do(device, "tap icon f00d", Listed);
        // The last write time shows whether an upload happened: dismissing must leave it alone,
        // and saving must move it forward.
        Assert.Equal(written, File.GetLastWriteTimeUtc(pdf));

        Do(device, "tap " + Pdf, "modal: SyncfusionPdfPage");
        Do(device, "tap icon f0c7", Listed);
        Assert.True(File.GetLastWriteTimeUtc(pdf) > written, "the PDF was not uploaded");
    }

    [Fact]
    public void Email_ShowsHeadersBodyAndAttachments()
    {
        using var device = OpenDocuments();
        // Attachments: 1 appears only once the message is parsed; the rendered body is an
        // index.html under the device's files folder, in a folder named after the message.
        var screen = Do(device, "tap " + Eml, "Attachments: 1");
        var index = Path.Combine(device.DataFolder, "files/Email/Anfrage Fenster/index.html");
        // Sent at 16:05 (+02:00), shown on a 24-hour clock in the device's time.
        var sent = new DateTimeOffset(2024, 4, 16, 16, 5, 0, TimeSpan.FromHours(2)).LocalDateTime.ToString("yyyy.MM.dd HH:mm");
        foreach (var text in new[] { "Anfrage Fenster Schulhaus Seewil", "<petra.suter@seewil.example>", "<anna.muster@musterbau.example>", sent, "WebView \"file://" + index })
            Assert.Contains(text, screen);
        // The body keeps its HTML markup in that file rather than being flattened to text.
        Assert.Contains("<b>Pos. 221</b>", File.ReadAllText(index));
        device.Send("tap Fensterliste.csv");
        // The attachment opens through the file provider, with the space in the folder name
        // percent-encoded.
        Assert.Contains(FileProvider + "Email/Anfrage%20Fenster/Fensterliste.csv", device.Send("intents"));

        device.Send("back");
        screen = Do(device, "tap Besprechung Holzbau.msg", "Besprechung Holzbau Schulhaus Seewil");
        Assert.Contains("<bauleitung@musterbau.example>", screen);
        Assert.Contains("Gerne bestätige ich unsere Besprechung", screen);
    }

    [Fact]
    public void OtherFile_OpensThroughTheAppsProvider()
    {
        using var device = OpenDocuments();
        device.Send("tap " + Listed);
        // A file with no viewer in the app leaves as a view intent on the app's documents
        // provider; the document id is the address path with its colon and backslashes
        // percent-encoded, and the type is matched only by its prefix.
        Assert.Contains("VIEW content://ch.seldenor.valrivioapp.documents/document/root%3Aadressen%5C1001%5CWerkvertrag.docx type=application/vnd.openxml", device.Send("intents"));
    }

    [Fact]
    public void Share_FromPdfAndEmail_HandsTheFileOver()
    {
        using var device = OpenDocuments();
        Do(device, "tap " + Pdf, "modal: SyncfusionPdfPage");
        // The PDF is shared before the viewer closes, so both shares end up in the one intents log
        // read below.
        device.Send("tap icon f14d");
        Do(device, "tap icon f00d", Listed);
        Do(device, "tap " + Eml, "Attachments: 1");
        device.Send("tap Share");
        var intents = device.Send("intents");
        foreach (var name in new[] { "Offerte%202024-031.pdf", "Anfrage%20Fenster.eml" })
            Assert.Contains(FileProvider + "Downloads/adressen%5C1001%5C/" + name + " flags=GrantReadUriPermission", intents);
    }
}
