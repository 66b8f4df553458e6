// Stand-in for the host platform's medical document generator: a real PDF (iTextSharp) of the questionnaire
// answers or the form the caller hands in, with the logo, signature and profile pictures when their files exist
// (the logo's URL is read as the site's file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Host;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Localization;

namespace Nop.Services.Helpers
{
    public interface IDocumentsGeneratorHelper
    {
        byte[] GenerateMedicalDocument(MedicalDocumentTypeName documentType, string logoPath, string signaturePath, string profilePicturePath,
            MedicalDocumentModel model, ref string error);
    }

    /// <summary>What a medical document is made of.</summary>
    public class MedicalDocumentModel
    {
        public int PatientId { get; set; }
        public int? ConsultationId { get; set; }
        public List<QuestionnaireResponseDetail> MedicalReportAnswers { get; set; }
        public int FromDoctorId { get; set; }
        public int QuestionnaireTemplateId { get; set; }
        /// <summary>0: every patient of a group consultation.</summary>
        public int SelectedPatientId { get; set; }
        public int? ToDoctorId { get; set; }
        public string Diagnosis { get; set; }
        public string LetterContent { get; set; }
        public string ReasonMedicalHistory { get; set; }
        public string PersonalPathologicalHistory { get; set; }
        public string MedicalTreatment { get; set; }
        public string KnownAlergies { get; set; }
        public string ClinicalExam { get; set; }
        public string ParaclinicalInvestigations { get; set; }
    }

    public class DocumentsGeneratorHelper : IDocumentsGeneratorHelper
    {
        private readonly ILocalizationService localizationService;

        public DocumentsGeneratorHelper(ILocalizationService localizationService) => this.localizationService = localizationService;

        public byte[] GenerateMedicalDocument(MedicalDocumentTypeName documentType, string logoPath, string signaturePath, string profilePicturePath,
            MedicalDocumentModel model, ref string error)
        {
            var patient = HostData.Table<Customer>().FirstOrDefault(c => c.Id == model.PatientId);
            // With no doctor in the model, the consultation's doctor.
            var doctorId = model.FromDoctorId != 0 ? model.FromDoctorId : HostData.Table<Consultation>().FirstOrDefault(c => c.Id == model.ConsultationId)?.OnlineNutritionistId;
            var doctor = HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.Id == doctorId);
            var template = HostData.Table<QuestionnaireHeader>().FirstOrDefault(h => h.Id == model.QuestionnaireTemplateId);
            using (var output = new MemoryStream())
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, output);
                document.Open();
                AddImage(document, logoPath);
                document.Add(new Paragraph(localizationService.GetResource(documentType.GetDescription()), FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
                document.Add(new Paragraph(template?.QuestionnaireName ?? ""));
                document.Add(new Paragraph("Patient: " + patient?.FullName));
                document.Add(new Paragraph("Consultation: #" + model.ConsultationId));
                document.Add(new Paragraph("Specialist: " + doctor?.FullName));
                AddImage(document, profilePicturePath);
                foreach (var question in (model.MedicalReportAnswers ?? new List<QuestionnaireResponseDetail>()).GroupBy(a => a.QuestionId))
                {
                    var text = HostData.Table<Question>().FirstOrDefault(q => q.Id == question.Key)?.Text;
                    var answers = question.Select(a => a.QuestionAnswer == null ? a.UserInput : a.QuestionAnswer.Text + (string.IsNullOrEmpty(a.UserInput) ? "" : ": " + a.UserInput));
                    document.Add(new Paragraph(text + " " + string.Join(", ", answers)));
                }
                var toDoctor = HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.Id == model.ToDoctorId);
                if (toDoctor != null) document.Add(new Paragraph("To: " + toDoctor.FullName));
                AddField(document, "Diagnosis", model.Diagnosis);
                AddField(document, "Reason and medical history", model.ReasonMedicalHistory);
                AddField(document, "Personal pathological history", model.PersonalPathologicalHistory);
                AddField(document, "Known allergies", model.KnownAlergies);
                AddField(document, "Clinical exam", model.ClinicalExam);
                AddField(document, "Paraclinical investigations", model.ParaclinicalInvestigations);
                AddField(document, "Treatment", model.MedicalTreatment);
                AddField(document, "Content", model.LetterContent);
                AddImage(document, signaturePath);
                document.Close();
                return output.ToArray();
            }
        }

        private static void AddField(Document document, string label, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            document.Add(new Paragraph(label + ":", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 11)));
            document.Add(new Paragraph(value));
        }

        /// <summary>A file's path, or the site's file a URL (the logo's) names.</summary>
        private static void AddImage(Document document, string path)
        {
            if (!string.IsNullOrEmpty(path) && !File.Exists(path) && Uri.TryCreate(new Uri("http://localhost/"), path, out var url) && url.Scheme.StartsWith("http"))
                path = HostingEnvironment.MapPath("~" + url.AbsolutePath);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            var image = Image.GetInstance(path);
            image.ScaleToFit(120, 60);
            document.Add(image);
        }
    }
}
