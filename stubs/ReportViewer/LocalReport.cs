// Stand-in for Microsoft.Reporting.WinForms (the ReportViewer package is not served here): only the
// members the app calls. Render writes a plain one-page PDF with a line for each textbox of the
// report definition, in order: a constant as it is, an expression of the form
// ="Label: " & First(Fields!X.Value, "DS_Name") with the named data source's first item's X put in.
// It does not lay out the report, draws no images and knows no other expressions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Warning
    {
        public string Message { get; set; }
    }

    public class LocalReport
    {
        string definition;

        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        public void LoadReportDefinition(Stream report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report), "The report definition is missing.");
            using (var reader = new StreamReader(report))
                definition = reader.ReadToEnd();
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            if (definition == null)
                throw new InvalidOperationException("No report definition has been loaded.");
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only PDF is rendered.");

            var lines = new List<string>();
            var problems = new List<Warning>();
            foreach (var textbox in XDocument.Parse(definition).Descendants().Where(x => x.Name.LocalName == "Textbox"))
            {
                var line = new StringBuilder();
                foreach (var value in textbox.Descendants().Where(x => x.Name.LocalName == "Value"))
                    line.Append(Evaluate(value.Value, problems));
                lines.Add(line.ToString());
            }

            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = problems.ToArray();
            return Pdf(lines);
        }

        static readonly Regex FirstField = new Regex(@"^=""(?<label>[^""]*)""\s*&\s*First\(Fields!(?<field>\w+)\.Value,\s*""(?<source>\w+)""\)$");

        /// <summary>
        /// A constant as it is; ="Label: " & First(Fields!X.Value, "DS_Name") as the label and X of
        /// the named data source's first item. Any other expression is left out with a warning.
        /// </summary>
        string Evaluate(string value, List<Warning> problems)
        {
            if (!value.StartsWith("="))
                return value;
            var match = FirstField.Match(value.Trim());
            if (!match.Success)
            {
                problems.Add(new Warning { Message = "Expression not rendered: " + value });
                return "";
            }
            string label = match.Groups["label"].Value, field = match.Groups["field"].Value;
            var source = DataSources.FirstOrDefault(x => x.Name == match.Groups["source"].Value);
            object item = source == null ? null : ((source.Value as IEnumerable) ?? new object[0]).Cast<object>().FirstOrDefault();
            var property = item == null ? null : item.GetType().GetProperty(field);
            if (property == null)
            {
                problems.Add(new Warning { Message = "No value for " + field + " in " + match.Groups["source"].Value });
                return label;
            }
            return label + Text(property.GetValue(item));
        }

        static string Text(object value)
        {
            string s = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\r\n", " ").Replace("\n", " ");
            return s.Length > 90 ? s.Substring(0, 90) + "..." : s;
        }

        /// <summary>
        /// A one-page A4 PDF with the lines in 7-point Helvetica, as many as the page holds.
        /// </summary>
        static byte[] Pdf(List<string> lines)
        {
            var content = new StringBuilder("BT /F1 7 Tf 8 TL 36 806 Td\n");
            for (int i = 0; i < lines.Count && i < 96; i++)
                content.Append("(" + lines[i].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            content.Append("ET\n");

            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "endstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            foreach (var o in objects)
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append(offsets.Count + " 0 obj\n" + o + "\nendobj\n");
            }
            int xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }
    }
}
