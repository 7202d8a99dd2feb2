/*
 * Reads and writes a project folder's preview.xml, which holds the creation time as an epoch
 * value, the duration in ticks, the frame count and the preview frame strings stored as attributes
 * frame0, frame1 and so on. LoadPreview falls back to default values on any failure, while
 * WritePreviewInfo returns a failure as an error Try value.
 */
using System.IO;
using System.Xml;
using System;
using DraviDor.Logging;
using DraviDor.Model;
using System.Xml.Linq;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;

namespace DraviDor.DocumentEnumeration
{
	internal static class DocumentIO
	{
		internal static ProjectPreview LoadPreview(int projectId, string projectFolder, string documentsFolder)
		{
			string[] previewFrames;
			DateTime dateCreatedUtc;
			DateTime lastModifiedUtc;
			TimeSpan totalDuration;
			int totalFrames;

			try
			{
				string xmlpathname = Path.Combine(projectFolder, "preview.xml");
				XDocument xmldoc;
				// DTDs are rejected and no resolver is set, so loading never pulls in external
				// files.
				using (var reader = XmlReader.Create(xmlpathname, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
					xmldoc = XDocument.Load(reader);
				var rootElement = xmldoc.Element("ica2Preview");
				
				// Each explicit XElement cast throws when its element is missing or malformed.
				// That sends the whole load to the catch block, so a partly broken file gives all
				// default values.
				dateCreatedUtc = DateTimeExtensions.FromEpoch((long)rootElement.Element("dateCreated"));
				// The modified time comes from the file itself, not from the XML.
				lastModifiedUtc = File.GetLastWriteTimeUtc(xmlpathname);
				totalDuration = TimeSpan.FromTicks((long)rootElement.Element("totalDuration"));
				totalFrames = (int)rootElement.Element("totalFrames");

				// Missing frame attributes become null: with NumPreviewFrames 3 and only frame0
				// and frame2 present, the result is value, null, value, and extra attributes are
				// ignored.
				previewFrames = rootElement.Element("preview") == null ? new String[DocumentConstants.NumPreviewFrames] : Enumerable.Range(0, DocumentConstants.NumPreviewFrames).Select(index => rootElement.Element("preview").Attribute("frame" + index)?.Value).ToArray();
			}
			catch (Exception) // Preview file missing or corrupt.
			{
				previewFrames = new String[DocumentConstants.NumPreviewFrames];
				dateCreatedUtc = DateTime.UtcNow;
				lastModifiedUtc = DateTime.UtcNow;
				totalDuration = TimeSpan.Zero;
				totalFrames = 0;
			}

			return new ProjectPreview(projectId, projectFolder, documentsFolder, previewFrames, dateCreatedUtc, lastModifiedUtc, totalDuration, totalFrames);
		}

		internal static Try<Unit, Exception> WritePreviewInfo(ProjectPreview document)
		{
			try
			{
				var writer = XmlWriter.Create(Path.Combine(document.ProjectFolder, "preview.xml"),
				                              new XmlWriterSettings()
				                              {
					Encoding = System.Text.Encoding.UTF8,
					
					NewLineHandling = NewLineHandling.Replace,
					NewLineChars = Environment.NewLine,
					Indent = true,
					IndentChars = "\t"
				});
			
				writer.WriteStartElement("ica2Preview");
				// The version attribute is written but LoadPreview does not read it back.
				writer.WriteAttributeString("formatVersion", "1");
				writer.WriteElementString("dateCreated", document.DateCreatedUtc.ToEpoch().ToString());
				writer.WriteElementString("totalDuration", document.TotalDuration.Ticks.ToString());
				writer.WriteElementString("totalFrames", document.TotalFrames.ToString());

				writer.WriteStartElement("preview");
				for (int i = 0; i < document.PreviewFrames.Length; i++)
					writer.WriteAttributeString("frame" + i, document.PreviewFrames[i]);
				writer.WriteEndElement();
			
				writer.WriteEndElement();
			
				writer.Close();
			} catch (Exception e)
			{
				return TryValue.Error<Unit, Exception>(e);
			}

			return TryValue.Result<Unit, Exception>(Unit.unit);
		}
	}
}
