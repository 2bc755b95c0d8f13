// A plain stand-in for the report engine that Program.cs calls, which the NuGet registry here doesn't serve:
// it lays out the template's texts with their [path] fields filled from the JSON data.
using System.Data.Common;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FastReport.Data.JsonConnection;
using FastReport.Export.Html;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace FastReport
{
    public class ReportDictionary
    {
        public List<JsonDataSourceConnection> Connections = new();
    }

    public class Report : IDisposable
    {
        XElement template;
        public ReportDictionary Dictionary = new();
        // Prepared pages: each text at its place in pixels.
        public List<List<(double X, double Y, string Text)>> Pages = new();

        public void Load(string path)
        {
            template = XElement.Load(path);
            foreach (var element in template.Elements("Dictionary").Elements("JsonDataSourceConnection"))
            {
                Dictionary.Connections.Add(new JsonDataSourceConnection
                {
                    ConnectionString = (string)element.Attribute("ConnectionString"),
                    TableName = (string)element.Element("JsonTableDataSource")?.Attribute("Name") ?? "JSON"
                });
            }
        }

        /// <summary>
        /// Returns nothing in this stub, whereas the real Report.Prepare returns a bool telling
        /// whether the report was prepared.
        /// </summary>
        public void Prepare()
        {
            var scope = new Dictionary<string, JsonElement>();
            foreach (var connection in Dictionary.Connections)
                scope[connection.TableName] = connection.Data;
            foreach (var page in template.Elements("ReportPage"))
            {
                var texts = new List<(double, double, string)>();
                double top = 0;
                foreach (var band in page.Elements())
                {
                    var source = (string)band.Attribute("DataSource");
                    var data = source == null ? default : Find(source, scope);
                    foreach (var row in data.ValueKind == JsonValueKind.Array ? data.EnumerateArray().ToList() : new List<JsonElement> { data })
                    {
                        var rowScope = new Dictionary<string, JsonElement>(scope);
                        if (source != null)
                            rowScope[source] = row;
                        foreach (var text in band.Elements("TextObject"))
                        {
                            texts.Add(((double?)text.Attribute("Left") ?? 0, top + ((double?)text.Attribute("Top") ?? 0),
                                Regex.Replace((string)text.Attribute("Text") ?? "", @"\[([^\]]+)\]", match =>
                                {
                                    var value = Find(match.Groups[1].Value, rowScope);
                                    return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
                                })));
                        }
                        top += (double?)band.Attribute("Height") ?? 0;
                    }
                }
                Pages.Add(texts);
            }
        }

        // The path starts with the longest table or band data source that fits; the rest names properties.
        static JsonElement Find(string path, Dictionary<string, JsonElement> scope)
        {
            var name = scope.Keys.Where(key => (path + ".").StartsWith(key + ".")).MaxBy(key => key.Length);
            var value = name == null ? default : scope[name];
            foreach (var property in path.Substring(name?.Length ?? 0).Split('.', StringSplitOptions.RemoveEmptyEntries))
                value = value.ValueKind == JsonValueKind.Object && value.TryGetProperty(property, out var next) ? next : default;
            return value.ValueKind == JsonValueKind.Undefined ? throw new Exception("No data found for [" + path + "]") : value;
        }

        public void Export(HTMLExport export, Stream stream)
        {
            // Takes only an HTMLExport in this stub, whereas the real Report.Export accepts any
            // export type.
            export.Export(this, stream);
        }

        /// <summary>
        /// Does nothing in this stub, whereas the real Report releases the resources it holds on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace FastReport.Data.JsonConnection
{
    public class JsonDataSourceConnection
    {
        public string ConnectionString;
        public string TableName;
        public JsonElement Data;

        public void CreateAllTables()
        {
            Data = JsonDocument.Parse(new JsonDataSourceConnectionStringBuilder { ConnectionString = ConnectionString }.Json).RootElement;
        }
    }

    public class JsonDataSourceConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Json
        {
            get { return (string)this["Json"]; }
            set { this["Json"] = value; }
        }
    }
}

namespace FastReport.Export.Html
{
    public class HTMLExport : IDisposable
    {
        public bool EmbedPictures;
        public bool SinglePage;
        public bool SubFolder;

        public void Export(Report report, Stream stream)
        {
            using var writer = new StreamWriter(stream);
            writer.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>");
            foreach (var page in report.Pages)
            {
                writer.Write("<div style=\"position:relative;height:1123px\">");
                foreach (var (x, y, text) in page)
                    writer.Write(FormattableString.Invariant($"<div style=\"position:absolute;left:{x}px;top:{y}px\">{WebUtility.HtmlEncode(text)}</div>"));
                writer.Write("</div>");
            }
            writer.Write("</body></html>");
        }

        public void Dispose()
        {
        }
    }
}

namespace FastReport.Export.PdfSimple
{
    public class PDFSimpleExport : IDisposable
    {
        // One A4 page per prepared page; 96 pixels to the inch become 72 points.
        public void Export(Report report, Stream stream)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var page in report.Pages)
            {
                var pdfPage = builder.AddPage(PageSize.A4);
                foreach (var (x, y, text) in page)
                    pdfPage.AddText(text, 10, new PdfPoint(x * 0.75, pdfPage.PageSize.Height - 10 - y * 0.75), font);
            }
            stream.Write(builder.Build());
        }

        public void Dispose()
        {
        }
    }
}
