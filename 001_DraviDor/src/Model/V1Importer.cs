using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
	public static class V1Importer
	{
		// from the V1 Capture.cs/GetFullCapturePathFromID ...
		const string CaptureTemplate = "/Capture/{0}.jpg";
		/// <summary>
		/// Filled with the BackgroundImage element text to form the package part path.
		/// </summary>
		const string BackgroundTemplate = "/Background/{0}.jpg";
		// ibid. but the old tolerance values where from 0->8000 -- double the same range as the new slider
		const double MaxChromaKeyTolerance = 8000.0;
		// V1 line widths where in the old PictureCanvas coord system (not the new 640x480 virtual space), so apply a magic multiplier
		const double LineWidthScale = 0.4;

		/// <summary>
		/// Import the V1 project into an (assumed empty) Project
		/// </summary>
		public static void ImportIntoEmptyProject(string sourceFile, Project project)
		{
			using (var sourcePackage = Package.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				var projectUri = PackUriHelper.CreatePartUri(new System.Uri("Projects.xml", System.UriKind.Relative));
				// The message names the part the importer expects in the package.
				var projectPart = sourcePackage.GetPart(projectUri) ?? throw new System.Exception("Projects.xml cannot be found");
				var sourceXml = XDocument.Load(projectPart.GetStream()).Element("ICanAnimate");

				DoImport(sourcePackage, project, sourceXml);
			}
		}

		static string MakeUniqueClipName(Project project, string desiredName)
		{
			// The name is returned unchanged if it is free; otherwise a space and a number
			// starting at 2 are appended, e.g. "Walk" becomes "Walk 2", then "Walk 3".
			if (!project.Clips.Any(x => x.Name.Current == desiredName))
				return desiredName;
			var delimiter = " ";
			// No upper bound; the loop ends only when an unused name is found.
			for (int i = 2; true; i++)
			{
				var resultName = desiredName + delimiter + i.ToString();
				if (!project.Clips.Any(x => x.Name.Current == resultName))
					return resultName;
			}
		}

		static void DoImport(Package sourcePackage, Project project, XElement projectElement)
		{
			// Load the frames from the source package
			foreach (var clip_element in projectElement.Elements("Clip"))
			{
				// Create a clip
				var clipName = clip_element.Attribute("clipName").Value;
				clipName = MakeUniqueClipName(project, clipName);
				Clip clip = project.AddEmptyClip(clipName);
				// Imported clips get a white background.
				clip.BackgroundColor.Current = Colors.White;
				project.Clips.Add(clip);
				StopMotionTrack smTrack = new StopMotionTrack(Track.AllocId());
				clip.Tracks.Add(smTrack);

				// The explicit casts throw if an attribute is missing or cannot be parsed.
				clip.FrameMultiplier.Current = (int)clip_element.Attribute("limitingFactor");
				var clipSize = new Size(
					(double)clip_element.Attribute("clipWidth"),
					(double)clip_element.Attribute("clipHeight")
					);

				// Counted over all Frame elements, including frames later dropped for having no
				// capture, so drawing tracks may run longer than the stop-motion track.
				int totalFrames = clip_element.Elements("Frame").Count();

				if (clip_element.Element("BackgroundImage") != null)
				{
					// Import a background image
					var backgroundSource = string.Format(BackgroundTemplate, clip_element.Element("BackgroundImage").Value);
					var sourceImageStream = sourcePackage.GetPart(new System.Uri(backgroundSource, System.UriKind.Relative)).GetStream();

					// temp file to load it into the Project
					string tempFile = Path.GetTempFileName();
					Stream tempStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
					// The image is copied out to a temporary file because ImportDrawingImage takes
					// a file path, not a stream.
					CopyStream(sourceImageStream, tempStream);
					sourceImageStream.Close();
					tempStream.Close();

					var sourceResource = project.ImportDrawingImage(tempFile);

					// Add the background image to the clip as a drawing layer
					DrawingTrack bgDrawingTrack = new DrawingTrack(Track.AllocId());
					bgDrawingTrack.Length.Current = totalFrames;
					clip.Tracks.Add(bgDrawingTrack);

					var bgDrawingObject = PathObject.CreateRectangle();
					// These values cover the whole -1.33..1.33 by -1..1 view, so the image fills
					// the frame.
					bgDrawingObject.KeyFrames.Add(0, new DrawingKeyFrame(
						new Vector(-1.33, -1),
						new Vector(2.67, 2),
						0, 0));
					bgDrawingObject.ImageResource.Current = sourceResource;
					bgDrawingObject.FillType.Current = FillType.Image;
					bgDrawingObject.HasLine.Current = false;
					// The image stays visible on every frame.
					bgDrawingObject.FrameSpan = int.MaxValue;
					bgDrawingTrack.Objects.Add(bgDrawingObject);
				}

				// Created lazily in ImportFrame and shared by every later frame of this clip, so
				// all drawings land on one track.
				DrawingTrack currentDrawingTrack = null;
				var frameIndex = 0;
				foreach (var frame_element in clip_element.Elements("Frame"))
				{
					// Load in the frame
					ImportFrame(sourcePackage, project, clip, smTrack, ref currentDrawingTrack, clipSize, frame_element, frameIndex);
					frameIndex++;
				}

				if (currentDrawingTrack != null)
				{
					// The drawing track is sized only after every frame has been imported.
					currentDrawingTrack.Length.Current = totalFrames;
				}

				// Must have an audio track or won't be able to add more
				clip.Tracks.Add(new AudioTrack(Track.AllocId()));
			}
		}

		static void CopyStream(Stream input, Stream output)
		{
			byte[] buffer = new byte[32 * 1024];
			int bytesRead;

			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, bytesRead);
			}
		}

		static void ImportFrame(Package sourcePackage, Project project, Clip clip, StopMotionTrack smTrack, ref DrawingTrack drawingTrack, Size clipSize, XElement frameElement, int frameIndex)
		{
			// IMPORTANT: frames without a capture are removed

			// Create a frame
			if (System.Guid.Parse(frameElement.Attribute("CaptureID").Value) != System.Guid.Empty)
			{
				var captureSource = string.Format(CaptureTemplate, frameElement.Attribute("CaptureID").Value);
				var sourceImageStream = sourcePackage.GetPart(new System.Uri(captureSource, System.UriKind.Relative)).GetStream();

				// copy the source stream to memory in case it is compressed
				var sizeHint = (int)sourceImageStream.Length;
				MemoryStream ms = new MemoryStream(sizeHint);
				CopyStream(sourceImageStream, ms);
				ms.Position = 0;
				// Bitmap is constructed from the in-memory copy, which stays open until the bitmap
				// is disposed below.
				var bitmap = new System.Drawing.Bitmap(ms);

				var frame = project.CreateFrame(bitmap);
				if (frame.IsNone)
					throw new System.IO.IOException("V1 import: an error occurred creating the frame");
				smTrack.Frames.Add(frame.Value);

				// Add Chroma key data
				frame.Value.ChromaKeySettings.Current = ParseChromaKeySettings(frameElement);


				bitmap.Dispose();
				ms.Dispose();
				sourceImageStream.Close();
			}

			// Add Drawings if present
			if (frameElement.Element("Drawings") != null)
			{
				// Create the DrawingTrack on demand, as with V1, you can have drawn in frames
				if (drawingTrack == null)
				{
					drawingTrack = new DrawingTrack(Track.AllocId());
					// Inserted at index 0 so drawings sit above the stop-motion and background
					// tracks.
					clip.Tracks.Insert(0, drawingTrack);
				}
				ImportDrawings(sourcePackage, project, clip, drawingTrack, frameIndex, clipSize, frameElement.Element("Drawings"));
			}
		}

		static ChromaKeySettings ParseChromaKeySettings(XElement frameElement)
		{
			// Each call starts from the defaults and then overwrites Enabled, Tolerance and, for
			// known model types, Color.
			ChromaKeySettings cks = ApplicationDefaults.DefaultChromaKeySettings;
			cks.Enabled = (bool)frameElement.Attribute("usesChromaKey");
			// V1 tollerance range was -> max 8000, so rescale to 0->1
			cks.Tolerance = (double)frameElement.Attribute("chromaKeyTolerance") / MaxChromaKeyTolerance;
			// enum checking from AA2.0 Definitions.as
			// public static const ColorModelType:String = "COLORMODEL_"
			// public static const COLORMODEL_RGB:String = ColorModelType + "RGB"; // 0
			// public static const COLORMODEL_CUSTOM:String = ColorModelType + "CUSTOM"; // 1
			// public static const COLORMODEL_RED:String = ColorModelType + "RED"; // 2
			// public static const COLORMODEL_GREEN:String = ColorModelType + "GREEN"; // 3
			// public static const COLORMODEL_BLUE:String = ColorModelType + "BLUE"; // 4

			switch ((int)frameElement.Attribute("chromaKeyColorModelType"))
			{
				case 0:
				case 1:
					cks.Color = DecodeColor(frameElement.Attribute("chromaKeyColor").Value);
					break;
				case 2:
					cks.Color = Colors.Red;
					break;
				case 3:
					cks.Color = Colors.Green;
					break;
				case 4:
					cks.Color = Colors.Blue;
					break;
			}
			return cks;
		}

		static Color DecodeColor(string text)
		{
			// V1 colors are in the form "#AARRGGBB" or "#RRGGBB". Assume full alpha when it is absent.
			var colourString = text.ToString();
			colourString = colourString.Replace("#", "");
			byte a = System.Convert.ToByte("ff", 16);
			byte i = 0;
			if (colourString.Length == 8)
			{
				a = System.Convert.ToByte(colourString.Substring(i, 2), 16);
				i = 2;
			}
			byte r = System.Convert.ToByte(colourString.Substring(i, 2), 16);
			i += 2;
			byte g = System.Convert.ToByte(colourString.Substring(i, 2), 16);
			i += 2;
			byte b = System.Convert.ToByte(colourString.Substring(i, 2), 16);
			return Color.FromArgb(a, r, g, b);
		}

		static void ImportDrawings(Package sourcePackage, Project project, Clip clip, DrawingTrack drawingTrack, int frameIndex, Size clipSize, XElement drawingsElement)
		{
			// Import paths ...
			foreach (var pathElement in drawingsElement.Elements("DrawingPath"))
			{
				ImportPath(sourcePackage, project, clip, drawingTrack, frameIndex, clipSize, pathElement);
			}
			// ... and groups ...
			foreach (var groupElement in drawingsElement.Elements("DrawingGroup"))
			{
				// Groups are flattened onto the same track and frame; nested groups recurse.
				ImportDrawings(sourcePackage, project, clip, drawingTrack, frameIndex, clipSize, groupElement);
			}
			// ... (ignoring ellipse, rectangle, text)
		}

		static Point ToNewCoords(Point point, Size clipSize)
		{
			// Maps 0..width to -1.33..1.34 and 0..height to -1..1. Example: width 400, x 200 gives
			// 0.005.
			return new Point(point.X / clipSize.Width * 2.67 - 1.33, point.Y / clipSize.Height * 2.0 - 1.0);
		}

		static void ImportPath(Package sourcePackage, Project project, Clip clip, DrawingTrack drawingTrack, int frameIndex, Size clipSize, XElement pathElement)
		{
			Geometry geom = System.Windows.Media.Geometry.Parse(pathElement.Attribute("DrawingPathValue").Value);
			if (geom is null)
				// fail quietly
				return;

			const double tolerance = 2.0;
			// The flattened geometry holds only line and polyline segments, so the loop below
			// reads every point.
			PathGeometry flattened = geom.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
			var points = new System.Collections.Generic.List<Point>();

			// convert the outline of the path into a sequence of points
			foreach (var figure in flattened.Figures)
			{
				points.Add(figure.StartPoint);
				foreach (var segment in figure.Segments)
				{
					if (segment is LineSegment)
						points.Add(((LineSegment)segment).Point);
					else if (segment is PolyLineSegment)
						points.AddRange(((PolyLineSegment)segment).Points);
				}
			}

			// V1 stores points in an arbitrary PictureCanvas coordinate system.
			// V2 stores points as ranges [-1.33, -1] -> [1.33, 1]. (The stated range is only so wide
			// to keep the original 4/3 aspect ratio).
			// All points are relative to first point.
			var minXY = points.Aggregate(points[0], (result, p) => new Point(System.Math.Min(p.X, result.X), System.Math.Min(p.Y, result.Y)));
			minXY = ToNewCoords(minXY, clipSize);
			// Points are stored relative to the top-left corner, and that corner becomes the
			// keyframe offset, so the shape keeps its absolute position.
			var convertedPoints = points.Select(p => ToNewCoords(p, clipSize) - (Vector)minXY);
			var pathObject = new PathObject();
			if (convertedPoints.Count() > 0)
			{
				pathObject.StartPoint = convertedPoints.First();
				foreach (var point in convertedPoints.Skip(1))
				{
					pathObject.Segments.Add(new LinePathSegment() { EndPoint = point });
				}
			}
			pathObject.StartFrame = frameIndex;
			// The keyframe is placed on the frame the path came from, with unit scale and no
			// rotation.
			pathObject.KeyFrames[frameIndex] = new DrawingKeyFrame((Vector)minXY, new Vector(1.0, 1.0), 0, 0);

			// Defaults so we can preview regardless of fill settings
			pathObject.FillType.Current = FillType.Color;
			pathObject.FillColor.Current = Colors.Purple;

			var graphicAttrs = pathElement.Element("GraphicAttributes");
			pathObject.HasLine.Current = (bool)graphicAttrs.Attribute("hasStroke");
			// Example: a V1 stroke width of 5 becomes 2.
			pathObject.LineWidth.Current = (double)graphicAttrs.Attribute("strokeWidth") * LineWidthScale;
			pathObject.LineColor.Current = DecodeColor(graphicAttrs.Attribute("strokeColor").Value);
			pathObject.FillType.Current = ((bool)graphicAttrs.Attribute("hasFill")) ? (FillType.Color) : (FillType.None);
			pathObject.FillColor.Current = DecodeColor(graphicAttrs.Attribute("fillColor").Value);

			drawingTrack.Objects.Add(pathObject);
		}
	}
}
