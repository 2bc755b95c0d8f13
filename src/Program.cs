/*
 * Turns a report template and a JSON file into a PDF or HTML file from the command line. Main
 * reads the "--key=value" options built by ParseArgs, loads the template, points the template's
 * first JSON connection at the file's text, prepares the report and exports it. The exit code is 0
 * for success, help or version, 1 for missing required options and 2 for any failure during
 * generation.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using FastReport.Data;
using FastReport.Export.Html;
using FastReport.Export.PdfSimple;

class Program
{
    static int Main(string[] args)
    {
        // Arguments without a leading "--" are dropped, so a call with only such arguments yields
        // an empty dictionary and shows help.
        var cliArgs = ParseArgs(args);

        // Handle --version early
        if (cliArgs.ContainsKey("version"))
        {
            // Only the key's presence is checked, so "--version=no" still prints the version and
            // exits.
            PrintVersion();
            return 0;
        }

        // Handle --help or no args
        if (cliArgs.ContainsKey("help") || cliArgs.Count == 0)
        {
            PrintHelp();
            return 0;
        }

        // All three options must be present; one given as a bare flag passes this check with the
        // value "true".
        if (!cliArgs.TryGetValue("template", out var templatePath) ||
            !cliArgs.TryGetValue("data", out var dataPath) ||
            !cliArgs.TryGetValue("output", out var outputPath))
        {
            Console.Error.WriteLine("❌ Missing required arguments.\n");
            PrintHelp();
            return 1;
        }

        // Any value other than "pdf" after lowercasing, such as "HTML" or "docx", takes the HTML
        // branch below.
        var format = cliArgs.TryGetValue("format", out var fmt)
            ? fmt.ToLowerInvariant()
            : "pdf";

        try
        {
			// Read JSON data
            var jsonText = File.ReadAllText(dataPath);
            // The JSON text itself becomes the connection string.
            var builder = new FastReport.Data.JsonConnection.JsonDataSourceConnectionStringBuilder();
			builder.Json = jsonText;
			
            // Setup JSON data source
			FastReport.Data.JsonConnection.JsonDataSourceConnection jsonConnection = null;

            using var report = new FastReport.Report();
			report.Load(templatePath);
            // Only the first JSON connection in the template's dictionary is rebound; other
            // connections keep their settings.
            foreach (var connection in report.Dictionary.Connections)
            {
				Console.WriteLine($"Connection found: {connection.ToString()} ({connection.GetType().Name})");
                if (connection is FastReport.Data.JsonConnection.JsonDataSourceConnection conn)
                {
                    jsonConnection = conn;
                    break;
                }
            }
            if (jsonConnection == null)
            {
                throw new Exception("No JSON data connection found in report.");
            }

			// Tables are rebuilt from the new connection string before Prepare fills the report
			// pages.
			jsonConnection.ConnectionString = builder.ToString();
			jsonConnection.CreateAllTables();
			
            // Prepare report
            report.Prepare();

            // Generate report
            if (format == "pdf")
            {
                using var pdfExport = new PDFSimpleExport();
                // FileMode.Create overwrites any existing output file.
                using var fs = new FileStream(outputPath, FileMode.Create);
                pdfExport.Export(report, fs);
                Console.WriteLine("Generated PDF: " + outputPath);
            }
            else
            {
				// Pictures are embedded and pages merged, with no subfolder, to produce a single
				// HTML file.
				using var htmlExport = new HTMLExport
{
    EmbedPictures = true,
    SinglePage = true,
    SubFolder = false
};

using var fs = new FileStream(outputPath, FileMode.Create);
report.Export(htmlExport, fs);

                Console.WriteLine("Generated HTML: " + outputPath);
            }

            return 0;
        }
        catch (Exception ex)
        {
            // Only the message is printed; the stack trace is not shown.
            Console.Error.WriteLine("Error generating report: " + ex.Message);
            return 2;
        }
    }

    static Dictionary<string, string> ParseArgs(string[] args)
    {
        // Keys compare without regard to case, so "--Template" and "--template" name the same
        // option.
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var arg in args)
        {
            if (arg.StartsWith("--"))
            {
                // Splitting at the first '=' only keeps "--data=a=b" as key "data" with value
                // "a=b"; a repeated key keeps its last value.
                var parts = arg.Substring(2).Split('=', 2);
                if (parts.Length == 1)
                    dict[parts[0]] = "true";
                else
                    dict[parts[0]] = parts[1];
            }
        }

        return dict;
    }

    static void PrintVersion()
    {
        var version = Assembly
            .GetExecutingAssembly()
            .GetName()
            .Version;

        Console.WriteLine();
        Console.WriteLine($"FastReportCliGenerator version {version}");
    }

    static void PrintHelp()
    {
        // Help output starts with the version line.
        PrintVersion();
        Console.WriteLine(
        @"
Usage:
  FastReportCliGenerator \
    --template=<file.frx> \
    --data=<data.json> \
    --output=<output.html|pdf> \
    [--format=html|pdf]

Options:
  --template   Path to FRX template (required)
  --data       Path to JSON data file (required)
  --output     Output file path (required)
  --format     html or pdf (default)
  --version    Show version and exit
  --help       Show this help

Examples:
  FastReportCliGenerator \
    --template=invoice.frx \
    --data=invoice.json \
    --output=invoice.html

  FastReportCliGenerator \
    --template=invoice.frx \
    --data=invoice.json \
    --output=invoice.pdf \
    --format=pdf
");
    }
}
