// Stand-in for the host platform's medical document generator: a real PDF written with iTextSharp from what the
// caller hands in (the document type, the logo, signature and avatar images when their files exist, the form).
using System;
using System.IO;
using System.Linq;
using Host;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.Helpers
{
    public interface IDocumentsGeneratorHelper
    {
        byte[] GenerateMedicalDocument(MedicalDocumentTypeName documentType, string logoPath, string signaturePath, string avatarPath, MedicalDocumentModel model, ref string exceptionMessage);
    }

    public class DocumentsGeneratorHelper : IDocumentsGeneratorHelper
    {
        public byte[] GenerateMedicalDocument(MedicalDocumentTypeName documentType, string logoPath, string signaturePath, string avatarPath, MedicalDocumentModel model, ref string exceptionMessage)
        {
            try
            {
                var patient = HostData.Table<Customer>().FirstOrDefault(c => c.Id == model.PatientId);
                var toDoctor = HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.Id == model.ToDoctorId);
                string title;
                HostData.Resources.TryGetValue(documentType.GetDescription(), out title);
                using (var stream = new MemoryStream())
                {
                    var document = new Document(PageSize.A4, 40, 40, 40, 40);
                    PdfWriter.GetInstance(document, stream);
                    document.Open();
                    AddImage(document, logoPath, 120);
                    AddImage(document, avatarPath, 60);
                    document.Add(new Paragraph(title ?? documentType.ToString(), FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
                    document.Add(new Paragraph("Patient: " + patient?.FullName));
                    if (model.ConsultationId > 0) document.Add(new Paragraph("Consultation: #" + model.ConsultationId));
                    if (toDoctor != null) document.Add(new Paragraph("To: " + toDoctor.FullName));
                    AddField(document, "Diagnosis", model.Diagnosis);
                    AddField(document, "Reason and medical history", model.ReasonMedicalHistory);
                    AddField(document, "Personal pathological history", model.PersonalPathologicalHistory);
                    AddField(document, "Known allergies", model.KnownAlergies);
                    AddField(document, "Clinical exam", model.ClinicalExam);
                    AddField(document, "Paraclinical investigations", model.ParaclinicalInvestigations);
                    AddField(document, "Treatment", model.MedicalTreatment);
                    AddField(document, "Content", model.LetterContent);
                    document.Add(new Paragraph("Date: " + DateTime.Now.ToString("dd/MM/yyyy")));
                    AddImage(document, signaturePath, 100);
                    document.Close();
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                exceptionMessage = e.Message;
                return null;
            }
        }

        private static void AddField(Document document, string label, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            document.Add(new Paragraph(label + ":", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 11)));
            document.Add(new Paragraph(value));
        }

        private static void AddImage(Document document, string path, float width)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            var image = Image.GetInstance(path);
            image.ScaleToFit(width, width);
            document.Add(image);
        }
    }
}
