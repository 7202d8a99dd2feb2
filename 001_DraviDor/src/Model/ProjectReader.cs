/*
 * Reads project.xml from a project folder into a Project. LoadProject checks the root's
 * formatVersion and passes version 2 to ProjectReaderV2; version 1 is parsed here. The version 1
 * reader fills project settings and the imported audio, video and drawing-image lists first,
 * because the tracks read later refer to those lists by position. Each clip element then becomes a
 * clip whose tracks are sent by element name to one reader per track kind, with DecodeColor,
 * DecodeVector and DecodePoint turning attribute text into WPF values. Track, frame and clip ids
 * are allocated fresh during loading rather than read from the file.
 */
using DraviDor.ReactiveModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.IO;

namespace DraviDor.Model
{
    /// <summary>
    /// Allows for loading Ica project XML files.
    /// </summary>
    public static class ProjectReader
    {
        /// <summary>
        /// Loads an Ica project from the specified file.
        /// </summary>
        /// <param name="projectFolder">The folder where the project lives.</param>
        /// <param name="projectId">The project id.</param>
        /// <returns>The loaded project.</returns>
        public static Project LoadProject(string projectFolder, int projectId, ApplicationModel appModel, out Clip activeClip)
        {
            // The file is always named project.xml inside the folder and its root must be
            // ica2Project. A missing root element or formatVersion attribute surfaces as a
            // NullReferenceException from the chained calls.
            XElement projectElement = XDocument.Load(Path.Combine(projectFolder, "project.xml")).Element("ica2Project");
            string formatVersion = projectElement.Attribute("formatVersion").Value;
            // The version is compared as a string, so text such as "1.0" gets FormatException
            // rather than being treated as 1.
            if (formatVersion == "1")
            {
                // Only the version 1 path receives appModel, which ReadVideoTrack needs to look up
                // video durations.
                return LoadV1Project(projectFolder, projectId, projectElement, appModel, out activeClip);
            }
            else if (formatVersion == "2")
            {
                return ProjectReaderV2.LoadV2Project(projectFolder, projectId, projectElement, out activeClip);
            }
            else
                throw new FormatException("Cannot load project with version " + formatVersion);

        }

        private static Project LoadV1Project(string projectFolder, int projectId, XElement projectElement, ApplicationModel appModel, out Clip activeClip)
        {
            Project project = new Project(projectFolder, projectId);

            // The settings below are optional and keep the Project's own defaults when absent. The
            // exception is aspectRatio, which must be present.
            if (projectElement.Attribute("userSaved") != null)
            {
                project.UserSaved = Boolean.Parse(projectElement.Attribute("userSaved").Value);
            }
            if (projectElement.Element("frameCounter") != null)
            {
                project.FrameCounter = int.Parse(projectElement.Element("frameCounter").Value);
            }
            if (projectElement.Element("recordingCounter") != null)
            {
                project.RecordingCounter = int.Parse(projectElement.Element("recordingCounter").Value);
            }
            project.AspectRatio.Current = ProjectEncoding.DecodeAspect(projectElement.Element("aspectRatio").Value);
            if (projectElement.Element("fps") != null)
            {
                project.Fps.Current = (double)projectElement.Element("fps");
            }

            // The active clip is kept only as an index here because no clips exist yet; it is
            // resolved after the clip loop. A missing or unparsable index leaves no active clip.
            int? activeClipIndex = null;
            XElement viewStateElement = projectElement.Element("viewState");
            if (viewStateElement != null)
            {
                XElement activeClipIndexElement = viewStateElement.Element("activeClipIndex");
                int value;
                if (activeClipIndexElement != null && int.TryParse(activeClipIndexElement.Value, out value))
                {
                    activeClipIndex = value;
                }
            }


            // Resource lists are read before clips because audio clips, video tracks and image
            // fills point into them by position, so list order must follow the file.
            if (projectElement.Element("importedAudio") != null)
            {
                foreach (var audioElement in projectElement.Element("importedAudio").Elements("audioFile"))
                {
                    string relativePath = audioElement.Attribute("relativePath").Value;
                    project.ImportedAudio.Add(new AudioProjectResource(project, relativePath));
                }
            }

            if (projectElement.Element("importedVideo") != null)
            {
                foreach (var videoElement in projectElement.Element("importedVideo").Elements("resource"))
                {
                    string relativePath = videoElement.Attribute("relativePath").Value;
                    project.ImportedVideo.Add(new ProjectResource(project, relativePath));
                }
            }
            if (projectElement.Element("importedDrawingImages") != null)
            {
                foreach (var imageElement in projectElement.Element("importedDrawingImages").Elements("file"))
                {
                    string relativePath = imageElement.Attribute("relativePath").Value;
                    project.ImportedDrawingImages.Add(new ProjectResource(project, relativePath));
                }
            }

            foreach (var clipElement in projectElement.Element("clips").Elements("clip"))
            {
                // Clips are added in document order, so their positions match the indices stored
                // in the file, including activeClipIndex.
                Clip clip = project.AddEmptyClip(clipElement.Attribute("name").Value);
                if (clipElement.Attribute("frameCounter") != null)
                {
                    clip.FrameCounter = int.Parse(clipElement.Attribute("frameCounter").Value);
                }
                if (clipElement.Element("backgroundColor") != null)
                {
                    clip.BackgroundColor.Current = DecodeColor(clipElement.Element("backgroundColor").Value);
                }
                if (clipElement.Element("introTransition") != null)
                {
                    // A name that is not a TransitionType member makes Enum.Parse throw, and the
                    // empty catch swallows it, leaving the clip's default transition.
                    try
                    {
                        clip.IntroTransition.Current = (TransitionType)Enum.Parse(typeof(TransitionType), (string)clipElement.Element("introTransition"));
                    }
                    catch { }
                }
                if (clipElement.Element("frameMultiplier") != null)
                {
                    clip.FrameMultiplier.Current = (int)clipElement.Element("frameMultiplier");
                }

                // The element name chooses the reader; any other track name is skipped without
                // error.
                foreach (var trackElement in clipElement.Element("tracks").Elements())
                {
                    if (trackElement.Name == "stopMotionTrack")
                    {
                        clip.Tracks.Add(ReadStopMotionTrack(project, trackElement));
                    }
                    else if (trackElement.Name == "audioTrack")
                    {
                        clip.Tracks.Add(ReadAudioTrack(project, trackElement));
                    }
                    else if (trackElement.Name == "drawingTrack")
                    {
                        clip.Tracks.Add(ReadDrawingTrack(project, trackElement));
                    }
                    else if (trackElement.Name == "videoTrack")
                    {
                        clip.Tracks.Add(ReadVideoTrack(appModel, project, trackElement));
                    }
                    else if (trackElement.Name == "titlesTrack")
                    {
                        clip.Tracks.Add(ReadTitlesTrack(project, trackElement));
                    }
                }
            }
            // The stored index is looked up in Clips only after every clip has been added.
            if (activeClipIndex != null)
                activeClip = project.Clips[(int)activeClipIndex];
            else
                activeClip = null;

            return project;
        }

        /// <summary>
        /// Invariant culture makes the period the decimal separator whatever the machine's locale,
        /// so "0.5,1" parses the same everywhere.
        /// </summary>
        private static IFormatProvider Inv { get { return System.Globalization.CultureInfo.InvariantCulture; } }

        /// <summary>
        /// Every '#' is removed first. Eight hex digits are read as AARRGGBB; any other length
        /// reads the first six as RRGGBB with alpha 255. Example: "#80FF0000" gives alpha 128, red
        /// 255, green 0, blue 0, and "00FF00" gives opaque green. Fewer than six digits makes
        /// Substring throw.
        /// </summary>
        private static Color DecodeColor(string text)
        {
            string source = text.ToString();
            source = source.Replace("#", "");
            byte alpha = Convert.ToByte("ff", 16);
            byte startIndex = 0;
            if (source.Length == 8)
            {
                alpha = Convert.ToByte(source.Substring(startIndex, 2), 16);
                startIndex = 2;
            }

            byte red = Convert.ToByte(source.Substring(startIndex, 2), 16);
            startIndex += 2;
            byte green = Convert.ToByte(source.Substring(startIndex, 2), 16);
            startIndex += 2;
            byte blue = Convert.ToByte(source.Substring(startIndex, 2), 16);

            return Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Parses "x,y" into a Vector. Only the first two comma-separated parts are used, and fewer
        /// than two makes the indexing throw. Example: "1.5,-2" gives (1.5, -2).
        /// </summary>
        private static Vector DecodeVector(string text)
        {
            string[] parts = text.Split(',');
            return new Vector(double.Parse(parts[0], Inv), double.Parse(parts[1], Inv));
        }

        /// <summary>
        /// Uses the same "x,y" text format as DecodeVector but produces a Point.
        /// </summary>
        private static Point DecodePoint(string text)
        {
            string[] parts = text.Split(',');
            return new Point(double.Parse(parts[0], Inv), double.Parse(parts[1], Inv));
        }

        private static StopMotionTrack ReadStopMotionTrack(Project project, XElement trackElement)
        {
            StopMotionTrack track = new StopMotionTrack(Track.AllocId());

            foreach (var frameElement in trackElement.Element("frames").Elements("frame"))
            {
                // All three path attributes are required; a missing one throws when .Value is read
                // on the null attribute.
                Frame frame = new Frame(frameElement.Attribute("rawImagePath").Value, frameElement.Attribute("previewPathPath").Value, frameElement.Attribute("thumbnailPath").Value, Frame.AllocId());

                var apertureElement = frameElement.Element("apertures");
                if (apertureElement != null)
                {
                    // Aperture sizes are stored as "width,height" text, decoded as a Vector and
                    // then copied into a Size.
                    var cleanApertureElement = apertureElement.Element("cleanAperture");
                    if (cleanApertureElement != null)
                    {
                        Vector size = DecodeVector(cleanApertureElement.Attribute("size").Value);
                        frame.CleanAperture = new Size(size.X, size.Y);
                    }

                    var productionApertureElement = apertureElement.Element("productionAperture");
                    if (productionApertureElement != null)
                    {
                        Vector size = DecodeVector(productionApertureElement.Attribute("size").Value);
                        frame.ProductionAperture = new Size(size.X, size.Y);
                    }
                }
                var transformElement = frameElement.Element("transform");
                if (transformElement != null)
                {
                    // The text must exactly match a CaptureFeedTransform member name, because
                    // Enum.Parse is case-sensitive here and throws on anything else.
                    frame.FrameTransform = (CaptureFeedTransform)Enum.Parse(typeof(CaptureFeedTransform), transformElement.Value);
                }

                // chromaKeySettings is required on every frame. A missing element fails at the
                // Attribute call, and a missing attribute makes the explicit XAttribute casts
                // throw.
                var chromaKeyElement = frameElement.Element("chromaKeySettings");
                frame.ChromaKeySettings.Current = new ChromaKeySettings
                {
                    Enabled = (bool)chromaKeyElement.Attribute("enabled"),
                    Tolerance = (double)chromaKeyElement.Attribute("tolerance"),
                    Smoothing = (double)chromaKeyElement.Attribute("smoothing"),
                    Color = DecodeColor(chromaKeyElement.Attribute("keyColor").Value)
                };

                if (frameElement.Element("maskObjects") != null)
                {
                    foreach (var maskObjectElement in frameElement.Element("maskObjects").Elements())
                    {
                        // Only polygonMask elements become mask shapes, and other mask kinds are
                        // ignored. The point order in the file becomes the polygon's vertex order.
                        if (maskObjectElement.Name == "polygonMask")
                        {
                            var shape = new PolygonMaskShape();
                            foreach (var pointElement in maskObjectElement.Element("points").Elements("point"))
                            {
                                shape.Points.Add(DecodePoint(pointElement.Attribute("coordinates").Value));
                            }
                            frame.MaskShapes.Add(shape);
                        }
                    }
                }

                track.Frames.Add(frame);
            }

            return track;
        }

        private static AudioTrack ReadAudioTrack(Project project, XElement trackElement)
        {
            AudioTrack track = new AudioTrack(Track.AllocId());

            foreach (var audioClipElement in trackElement.Elements("audioClip"))
            {
                // clipIndex points into ImportedAudio, which is why that list is filled before
                // clips. An index outside the list drops this audio clip without an error.
                int importedClipIndex = (int)audioClipElement.Attribute("clipIndex");
                if (importedClipIndex >= 0 && importedClipIndex < project.ImportedAudio.Count)
                {
                    // The three times are stored as tick counts of 100 ns each, so a startTime of
                    // 50000000 means 5 s.
                    var audioClip = new AudioClip(AudioClip.AllocId())
                    {
                        Source = project.ImportedAudio[importedClipIndex],
                        StartTime = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("startTime"))),
                        SourceStart = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("sourceStart"))),
                        SourceLength = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("sourceLength"))),
                        Volume = (float)audioClipElement.Attribute("volume")
                    };
                    track.AudioClips.Add(audioClip);
                }
            }

            return track;
        }

        private static DrawingTrack ReadDrawingTrack(Project project, XElement trackElement)
        {
            DrawingTrack track = new DrawingTrack(Track.AllocId());
            track.Length.Current = (int)trackElement.Attribute("length");

            // Objects are appended in file order, and that is the order the group object indices
            // refer to. Unrecognised element names reach the continue and add nothing to Objects.
            foreach (var objectElement in trackElement.Element("objects").Elements())
            {
                DrawingObject drawingObject = null;

                if (objectElement.Name == "rectangle")
                {
                    drawingObject = PathObject.CreateRectangle();
                }
                else if (objectElement.Name == "ellipse")
                {
                    drawingObject = new EllipseObject();
                }
                else if (objectElement.Name == "polygon")
                {
                    // A polygon becomes an open path whose first point is the start point and
                    // whose every later point adds a straight segment, so three points give two
                    // segments.
                    List<Point> points = new List<Point>();
                    foreach (var pointElement in objectElement.Element("points").Elements("point"))
                    {
                        points.Add(DecodePoint(pointElement.Attribute("coordinates").Value));
                    }
                    if (points.Count > 0)
                    {
                        PathObject pathObject = new PathObject();
                        pathObject.IsClosed = false;
                        pathObject.StartPoint = points[0];
                        for (int i = 1; i < points.Count; i++)
                        {
                            pathObject.Segments.Add(new LinePathSegment { EndPoint = points[i] });
                        }

                        drawingObject = pathObject;
                    }
                    else
                    {
                        // No points: an empty path keeps the object's place for group indices.
                        drawingObject = new PathObject();
                    }
                }
                else if (objectElement.Name == "path")
                {
                    // The closed flag and startPoint are required. Segments keep file order, and
                    // elements other than lineSegment and bezierSegment are skipped.
                    var pathObject = new PathObject();

                    var pathElement = objectElement.Element("segments");
                    pathObject.IsClosed = (bool)pathElement.Attribute("closed");
                    pathObject.StartPoint = DecodePoint(pathElement.Attribute("startPoint").Value);

                    foreach (var segmentElement in pathElement.Elements())
                    {
                        if (segmentElement.Name == "lineSegment")
                        {
                            pathObject.Segments.Add(new LinePathSegment
                            {
                                EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value)
                            });
                        }
                        else if (segmentElement.Name == "bezierSegment")
                        {
                            pathObject.Segments.Add(new BezierPathSegment
                            {
                                EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value),
                                Control1 = DecodePoint(segmentElement.Attribute("control1").Value),
                                Control2 = DecodePoint(segmentElement.Attribute("control2").Value)
                            });
                        }
                    }

                    drawingObject = pathObject;
                }
                else if (objectElement.Name == "text")
                {
                    // The nested initializer sets Current on the existing FontFamily value instead
                    // of replacing the property.
                    drawingObject = new TextObject
                    {
                        Text = objectElement.Element("content").Value,
                        FontFamily = { Current = objectElement.Element("fontFamily").Value }
                    };
                }
                else
                {
                    continue;
                }

                // StartFrame and FrameSpan keep the object's defaults when their elements are
                // missing.
                var startFrameElement = objectElement.Element("startFrame");
                if (startFrameElement != null)
                {
                    drawingObject.StartFrame = int.Parse(startFrameElement.Value);
                }
                var frameSpanElement = objectElement.Element("frameSpan");
                if (frameSpanElement != null)
                {
                    drawingObject.FrameSpan = int.Parse(frameSpanElement.Value);
                }

                // A line element both turns the outline on and supplies its thickness and colour.
                // Without it, HasLine is set to false explicitly.
                var lineElement = objectElement.Element("line");
                if (lineElement != null)
                {
                    drawingObject.HasLine.Current = true;
                    drawingObject.LineWidth.Current = (double)lineElement.Attribute("thickness");
                    drawingObject.LineColor.Current = DecodeColor((string)lineElement.Attribute("color"));
                }
                else
                {
                    drawingObject.HasLine.Current = false;
                }

                // Fill starts as None. When both attributes are present, color takes precedence
                // over imageIndex. An imageIndex outside ImportedDrawingImages still sets
                // FillType.Image but leaves ImageResource as it was.
                drawingObject.FillType.Current = FillType.None;
                var fillElement = objectElement.Element("fill");
                if (fillElement != null)
                {
                    if (fillElement.Attribute("color") != null)
                    {
                        drawingObject.FillType.Current = FillType.Color;
                        drawingObject.FillColor.Current = DecodeColor((string)fillElement.Attribute("color"));
                    }
                    else if (fillElement.Attribute("imageIndex") != null)
                    {
                        drawingObject.FillType.Current = FillType.Image;
                        int imageIndex = (int)fillElement.Attribute("imageIndex");
                        if (imageIndex >= 0 && imageIndex < project.ImportedDrawingImages.Count)
                        {
                            drawingObject.ImageResource.Current = project.ImportedDrawingImages[imageIndex];
                        }
                    }
                }

                // The keyframes element is required. Each keyframe is keyed by its frame number,
                // and its position and scale attributes are required.
                foreach (var keyFrameElement in objectElement.Element("keyframes").Elements("keyframe"))
                {
                    int frame = (int)keyFrameElement.Attribute("frame");
                    DrawingKeyFrame keyFrame = new DrawingKeyFrame
                    {
                        Position = DecodeVector((string)keyFrameElement.Attribute("position")),
                        Scale = DecodeVector((string)keyFrameElement.Attribute("scale"))
                    };
                    //Support reading old files
                    if (keyFrameElement.Attribute("rotation") != null)
                        keyFrame.Rotation = (double)keyFrameElement.Attribute("rotation");
                    //Support reading old files
                    if (keyFrameElement.Attribute("skew") != null)
                        keyFrame.Skew = (double)keyFrameElement.Attribute("skew");
                    drawingObject.KeyFrames.Add(frame, keyFrame);
                }

                track.Objects.Add(drawingObject);
            }

            // Groups are read only after all objects, so their numeric object indices can be
            // resolved against the finished Objects list.
            if (trackElement.Element("groups") != null)
            {
                foreach (var groupElement in trackElement.Element("groups").Elements())
                {
                    track.Groups.Add(ReadDrawingGroup(track, groupElement));
                }
            }

            return track;
        }

        /// <summary>
        /// Builds a group recursively, reading nested groups first and then member objects looked
        /// up by index in the track's Objects. Indices out of range are dropped. Every group
        /// element needs both a groups and an objects child, even when they are empty.
        /// </summary>
        private static DrawingGroup ReadDrawingGroup(DrawingTrack track, XElement groupElement)
        {
            DrawingGroup group = new DrawingGroup();

            foreach (var subgroupElement in groupElement.Element("groups").Elements())
            {
                group.Groups.Add(ReadDrawingGroup(track, subgroupElement));
            }

            foreach (var objectElement in groupElement.Element("objects").Elements())
            {
                // The explicit cast parses the element's text as an integer index.
                int objectIndex = (int)objectElement;
                if (objectIndex >= 0 && objectIndex < track.Objects.Count)
                {
                    group.DrawingObjects.Add(track.Objects[objectIndex]);
                }
            }

            return group;
        }

        /// <summary>
        /// A version 1 video track becomes a single clip that starts at zero and plays the whole
        /// source. Its length comes from the application's video cache, looked up by the resource's
        /// absolute path.
        /// </summary>
        private static VideoTrack ReadVideoTrack(ApplicationModel appModel, Project project, XElement trackElement)
        {
            int importedClipIndex = (int)trackElement.Attribute("resourceIndex");
            ProjectResource resource = project.ImportedVideo[importedClipIndex];

            VideoTrack track = new VideoTrack(Track.AllocId());
            int clipId = VideoTrack.AllocID();
            var duration = appModel.MediaRendering.VideoCache.GetDuration(resource.AbsolutePath);
            track.Clips.Insert(new { Id = clipId, Resource = resource, StartTime = TimeSpan.Zero, SourceStart = TimeSpan.Zero, SourceLength = duration });

            return track;
        }
        /// <summary>
        /// A version 1 titles track becomes one scroll-up titles clip at time zero.
        /// </summary>
        private static MyTitlesTrack ReadTitlesTrack(Project project, XElement trackElement)
        {
            MyTitlesTrack track = new MyTitlesTrack(Track.AllocId(), project);

            int id = MyTitlesTrack.AllocID();
            string text = trackElement.Element("text").Value;
            string fontFamily = trackElement.Element("fontFamily").Value;
            // The four settings are required child elements, and the double casts parse the text
            // of the elements.
            double linesPerSecond = (double)trackElement.Element("linesPerSecond");
            double linesPerScreen = (double)trackElement.Element("linesPerScreen");

            // The clip row and its ScrollUpTable row share the same id, which is what ties the
            // clip to its text and scroll settings.
            track.Clips.Insert(new { Id = id, Type = TitlesClipType.ScrollUp, StartTime = TimeSpan.Zero });
            track.ScrollUpTable.Insert(new { Id = id, LinesPerScreen = linesPerScreen, LinesPerSecond = linesPerSecond, FontFamily = fontFamily, Text = text });

            return track;
        }
    }
}
