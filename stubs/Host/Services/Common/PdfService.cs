// Stand-in for the host platform's PDF service: a real PDF (iTextSharp) of the HTML text the caller hands in.
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Common
{
    public interface IPdfService
    {
        void GetPdfByteArray(MemoryStream output, string html, Customer customer, string outputType);
    }

    public class PdfService : IPdfService
    {
        /// <summary>Writes a PDF titled with the output type and the customer's name, one paragraph per HTML line or paragraph.</summary>
        public void GetPdfByteArray(MemoryStream output, string html, Customer customer, string outputType)
        {
            var document = new Document(PageSize.A4);
            var writer = PdfWriter.GetInstance(document, output);
            writer.CloseStream = false;
            document.Open();
            document.Add(new Paragraph(outputType + (customer == null ? "" : " - " + customer.FullName), FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
            var lines = Regex.Split(html ?? "", @"<br\s*/?>|</p>|</div>|</li>|\n", RegexOptions.IgnoreCase)
                .Select(l => WebUtility.HtmlDecode(Regex.Replace(l, "<.*?>", "")).Trim()).Where(l => l.Length > 0);
            foreach (var line in lines)
                document.Add(new Paragraph(line));
            document.Close();
        }
    }
}
