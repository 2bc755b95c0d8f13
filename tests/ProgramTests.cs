/*
 * Runs the Program assembly's entry point in process and checks its exit code and output: the
 * example invoice template with its JSON data must give a PDF and an HTML file holding every
 * expected field, --version must print the version, a missing --data option must give exit code 1,
 * and a missing data file or an empty template must give exit code 2.
 */
using System.Reflection;
using UglyToad.PdfPig;
using Xunit;

public class ProgramTests
{
    static readonly string[] Invoice = { "--template=examples/invoice.frx", "--data=examples/invoice.json" };
    static readonly string[] Fields = { "INV-1001", "2026-12-01", "Acme", "57.5", "Widget", "2 x 12.5", "Gadget", "1 x 32.5" };

    static int Run(params string[] args)
    {
        // Loads the assembly by name and invokes its entry point, so Main must take a string array
        // and return an int, since the unboxing cast throws otherwise.
        return (int)Assembly.Load("Program").EntryPoint.Invoke(null, new object[] { args });
    }

    [Fact]
    public void PdfReportHoldsTheInvoice()
    {
        Assert.Equal(0, Run(Invoice.Append("--output=invoice.pdf").ToArray()));
        using var pdf = PdfDocument.Open("invoice.pdf");
        var text = pdf.GetPage(1).Text;
        Assert.All(Fields, field => Assert.Contains(field, text));
    }

    [Fact]
    public void HtmlReportHoldsTheInvoice()
    {
        Assert.Equal(0, Run(Invoice.Append("--output=invoice.html").Append("--format=HTML").ToArray()));
        var html = File.ReadAllText("invoice.html");
        Assert.All(Fields, field => Assert.Contains(field, html));
    }

    [Fact]
    public void VersionIsPrinted()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Assert.Equal(0, Run("--version"));
        Assert.Contains("version 1.0.0.0", output.ToString());
    }

    [Fact]
    public void BadInputGivesItsExitCode()
    {
        Assert.Equal(1, Run("--template=examples/invoice.frx", "--output=invoice.pdf"));
        Assert.Equal(2, Run("--template=examples/invoice.frx", "--data=missing.json", "--output=invoice.pdf"));
        File.WriteAllText("empty.frx", "<Report/>");
        Assert.Equal(2, Run("--template=empty.frx", "--data=examples/invoice.json", "--output=invoice.pdf"));
    }
}
