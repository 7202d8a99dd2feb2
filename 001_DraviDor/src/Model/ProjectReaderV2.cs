/*
 * Rebuilds a Project from a version-2 XML project element: project-level settings first, then the
 * imported audio, video and drawing-image resource lists, then each clip with its tracks, and last
 * the transitions block and the active clip. The order matters because later parts refer to
 * earlier ones by position. Audio clips, video clips and image fills index into the resource
 * lists, transitions and the active clip index into project.Clips, and drawing groups index into
 * their track's object list. Each track element goes to a reader chosen by its element name, and
 * small helpers decode colors, vectors and points from text.
 */
using DraviDor.ReactiveModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;



using System.Windows.Media;
using System.Xml.Linq;
using Drawing = System.Windows.Shapes;

namespace DraviDor.Model {
    /// <summary>
    /// Holds no state of its own; every member is static and works only from its arguments plus the
    /// id allocators it calls.
    /// </summary>
    public static class ProjectReaderV2 {
        /// <summary>
        /// Invariant culture, so "1.5" parses as one and a half under any user locale;
        /// DecodeVector, DecodePoint and the centered-titles font height rely on it.
        /// </summary>
        static IFormatProvider Inv { get { return CultureInfo.InvariantCulture; } }
        /// <summary>
        /// Returns the loaded Project and, through activeClip, the clip named by
        /// viewState/activeClipIndex, or null when that index is absent or not an integer.
        /// projectFolder and projectId go straight to the Project constructor.
        /// </summary>
        public static Project LoadV2Project(string projectFolder, int projectId, XElement projectElement, out Clip activeClip) {
            Project project = new Project(projectFolder, projectId);
            // Each optional setting is assigned only when present, so a file without it keeps the
            // value the Project constructor gave.
            if (projectElement.Attribute("userSaved") != null)
                project.UserSaved = Boolean.Parse(projectElement.Attribute("userSaved").Value);
            if (projectElement.Element("frameCounter") != null)
                project.FrameCounter = Int32.Parse(projectElement.Element("frameCounter").Value); 
            if (projectElement.Element("recordingCounter") != null)
                project.RecordingCounter = Int32.Parse(projectElement.Element("recordingCounter").Value);

            // Unlike the settings around it, aspectRatio is read unconditionally, so the element
            // must be present; its text is decoded by ProjectEncoding.
            project.AspectRatio.Current = ProjectEncoding.DecodeAspect(projectElement.Element("aspectRatio").Value);
            // The explicit XElement cast to double parses with XML number rules, so the decimal
            // separator must be a dot.
            if (projectElement.Element("fps") != null)
                project.Fps.Current = (double)projectElement.Element("fps");

            // Held until every clip is loaded, since the index refers to project.Clips, which is filled
            // only in the clip loop below.
            int? activeClipIndex = null;
            var viewStateElement = projectElement.Element("viewState");
            if (viewStateElement != null) {
                var activeClipIndexElement = viewStateElement.Element("activeClipIndex");
                int activeClipIndexVal;
                // TryParse rather than Parse: a non-numeric index leaves activeClipIndex null
                // instead of failing the whole load.
                if (activeClipIndexElement != null && int.TryParse(activeClipIndexElement.Value, out activeClipIndexVal))
                    activeClipIndex = activeClipIndexVal;
            }

            // Resource lists are filled before the clips because tracks refer to them by position:
            // audioClip clipIndex counts into ImportedAudio, videoClip resourceIndex into
            // ImportedVideo, and a drawing fill's imageIndex into ImportedDrawingImages. Element
            // order in the file therefore fixes each resource's index.
            if (projectElement.Element("importedAudio") != null) {
                foreach (XElement audioFileElement in projectElement.Element("importedAudio").Elements("audioFile")) {
                    string relativePath = audioFileElement.Attribute("relativePath").Value;
                    // Each resource keeps the project and a path relative to it; AbsolutePath
                    // combines the two when the file is opened.
                    project.ImportedAudio.Add(new AudioProjectResource(project, relativePath));
                }
            }
            if (projectElement.Element("importedVideo") != null) {
                foreach (XElement videoFileElement in projectElement.Element("importedVideo").Elements("resource")) {
                    string relativePath = videoFileElement.Attribute("relativePath").Value;
                    project.ImportedVideo.Add(new ProjectResource(project, relativePath));
                }
            }
            if (projectElement.Element("importedDrawingImages") != null) {
                foreach (XElement imageFileElement in projectElement.Element("importedDrawingImages").Elements("file")) {
                    string relativePath = imageFileElement.Attribute("relativePath").Value;
                    project.ImportedDrawingImages.Add(new ProjectResource(project, relativePath));
                }
            }

            // Clips are added in document order, so the n-th clip element gets index n in
            // project.Clips, the index that transitions and activeClipIndex use.
            foreach (XElement clipElement in projectElement.Element("clips").Elements("clip")) {
                Clip clip = project.AddEmptyClip(clipElement.Attribute("name").Value);

                if (clipElement.Attribute("frameCounter") != null)
                    clip.FrameCounter = Int32.Parse(clipElement.Attribute("frameCounter").Value);
                if (clipElement.Element("backgroundColor") != null)
                    clip.BackgroundColor.Current = DecodeColor(clipElement.Element("backgroundColor").Value);
                // A name that Enum.Parse rejects is swallowed by the empty catch, and the clip
                // keeps its default intro transition.
                if (clipElement.Element("introTransition") != null) {
                    try {
                        clip.IntroTransition.Current = (TransitionType)Enum.Parse(typeof(TransitionType), (string)clipElement.Element("introTransition"));
                    } catch {
                    }
                }
                if (clipElement.Element("frameMultiplier") != null)
                    clip.FrameMultiplier.Current = (int)clipElement.Element("frameMultiplier");

                // Each child of tracks is dispatched by element name; any other name adds no
                // track. Track order in the file becomes the order in clip.Tracks.
                foreach (XElement trackElement in clipElement.Element("tracks").Elements()) {
                    if (trackElement.Name == "stopMotionTrack")
                        clip.Tracks.Add(ReadStopMotionTrack(project, trackElement));
                    else if (trackElement.Name == "audioTrack")
                        clip.Tracks.Add(ReadAudioTrack(project, trackElement));
                    else if (trackElement.Name == "drawingTrack")
                        clip.Tracks.Add(ReadDrawingTrack(project, trackElement));
                    else if (trackElement.Name == "videoTrack")
                        clip.Tracks.Add(ReadVideoTrack(project, trackElement));
                    else if (trackElement.Name == "titlesTrack")
                        clip.Tracks.Add(ReadTitlesTrack(project, trackElement));
                }
            }

            // Runs after the clip loop so that beforeClip can index into project.Clips. A transition
            // found here overrides any introTransition read from the clip element itself.
            if (projectElement.Element("transitions") != null) {
                var transitionElement = projectElement.Element("transitions");
                var fromColor = DecodeColor(transitionElement.Attribute("startColor").Value);
                var toColor = DecodeColor(transitionElement.Attribute("endColor").Value);
                // Every child of transitions is visited, but only names that TransitionNameToType
                // knows change anything; the rest map to None and are skipped.
                foreach (var nextTransition in transitionElement.Elements()) {
                    var transitionType = TransitionNameToType(nextTransition.Name.ToString());
                    if (transitionType != TransitionType.None) {
                        // beforeClip is the index of the clip the transition leads into; for
                        // example, beforeClip="2" sets the intro of the third clip.
                        var clipIndex = (int)nextTransition.Attribute("beforeClip");
                        // duration is a tick count read through an int cast, so it tops out at
                        // int.MaxValue ticks, about 214.7 seconds; 10,000,000 ticks make one
                        // second.
                        var duration = TimeSpan.FromTicks((int)nextTransition.Attribute("duration"));
                        // A beforeClip at or past the clip count is ignored rather than failing
                        // the load.
                        if (clipIndex < project.Clips.Count) {
                            project.Clips[clipIndex].IntroTransition.Current = transitionType;
                            project.Clips[clipIndex].IntroTransitionDuration = duration;
                        }
                    }
                }
            }
            if (activeClipIndex != null)
                activeClip = project.Clips[activeClipIndex.Value];
            else
                activeClip = null;

            return project;
        }

        /// <summary>
        /// Maps the element names used inside transitions to TransitionType; any other name gives
        /// None, which the caller treats as skip this element.
        /// </summary>
        static TransitionType TransitionNameToType(string name) {
            switch (name) {
                case "crossfade":
                    return TransitionType.Crossfade;
                case "wipeLeftToRight":
                    return TransitionType.WipeLeftToRight;
                case "wipeRightToLeft":
                    return TransitionType.WipeRightToLeft;
                default:
                    return TransitionType.None;
            }
        }
        /// <summary>
        /// Accepts hex RRGGBB or AARRGGBB, with or without '#'. Example: "#80FF0000" strips to 8
        /// characters, so a = 0x80 and r, g, b start at offset 2, giving 0xFF, 0x00, 0x00; "00FF00"
        /// has 6 characters, keeps a = 0xFF and reads r = 0x00, g = 0xFF, b = 0x00.
        /// </summary>
        static System.Windows.Media.Color DecodeColor(string text) {
            var str = text.ToString();
            // Replace drops every '#', not only a leading one.
            str = str.Replace("#", "");
            // Alpha defaults to fully opaque for the six-digit form.
            var a = Convert.ToByte("ff", 16);
            byte start = 0;
            // Only a length of exactly 8 reads an alpha byte; any other length is read as RRGGBB
            // from the first character.
            if (str.Length == 8) {
                a = Convert.ToByte(str.Substring(start, 2), 16);
                start = 2;
            }
            var r = Convert.ToByte(str.Substring(start, 2), 16); start += 2;
            var g = Convert.ToByte(str.Substring(start, 2), 16); start += 2;
            var b = Convert.ToByte(str.Substring(start, 2), 16);
            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }
        /// <summary>
        /// Parses "x,y" with invariant culture, for example "1.5,-2" gives (1.5, -2). Only the
        /// first two comma-separated parts are used, and text without a comma throws on strList[1].
        /// </summary>
        static System.Windows.Vector DecodeVector(string text) {
            var strList = text.Split(',');
            return new System.Windows.Vector(
                double.Parse(strList[0], Inv),
                double.Parse(strList[1], Inv));
        }
        /// <summary>
        /// Same "x,y" format as DecodeVector, returned as a Point.
        /// </summary>
        static Point DecodePoint(string text) {
            var strList = text.Split(',');
            return new Point(
                double.Parse(strList[0], Inv),
                double.Parse(strList[1], Inv));
        }

        /// <summary>
        /// Builds one Frame per frames/frame element, in file order, each with a fresh id from
        /// Frame.AllocId.
        /// </summary>
        static StopMotionTrack ReadStopMotionTrack(Project project, XElement trackElement) {
            // All five track readers take their track id from the same Track.AllocId call.
            var track = new StopMotionTrack(Track.AllocId());
            foreach (XElement frameElement in trackElement.Element("frames").Elements("frame")) {
                // The three path attributes are passed in constructor order: raw image, then
                // previewPathPath, then thumbnail.
                var captureFrame = new Frame(
                    frameElement.Attribute("rawImagePath").Value,
                    frameElement.Attribute("previewPathPath").Value,
                    frameElement.Attribute("thumbnailPath").Value,
                    Frame.AllocId());
                // Both apertures are optional; each size is stored as an "x,y" vector and becomes
                // a Size of width x and height y.
                var aperturesElement = frameElement.Element("apertures");
                if (aperturesElement != null) {
                    var cleanApertureElement = aperturesElement.Element("cleanAperture");
                    if (cleanApertureElement != null) {
                        var size = DecodeVector(cleanApertureElement.Attribute("size").Value);
                        captureFrame.CleanAperture = new System.Windows.Size(size.X, size.Y);
                    }
                    var productionApertureElement = aperturesElement.Element("productionAperture");
                    if (productionApertureElement != null) {
                        var size = DecodeVector(productionApertureElement.Attribute("size").Value);
                        captureFrame.ProductionAperture = new System.Windows.Size(size.X, size.Y);
                    }
                }

                // Enum.Parse is case-sensitive here, so the transform text must match a
                // CaptureFeedTransform member name exactly.
                var transformElement = frameElement.Element("transform");
                if (transformElement != null)
                    captureFrame.FrameTransform = (CaptureFeedTransform)Enum.Parse(typeof(CaptureFeedTransform), transformElement.Value);

                // chromaKeySettings has no presence check and all four attributes are read, so
                // each frame needs them; the settings object is replaced as a whole.
                var keyingElement = frameElement.Element("chromaKeySettings");
                captureFrame.ChromaKeySettings.Current = new ChromaKeySettings() {
                    Enabled = (bool)keyingElement.Attribute("enabled"),
                    Tolerance = (double)keyingElement.Attribute("tolerance"),
                    Smoothing = (double)keyingElement.Attribute("smoothing"),
                    Color = DecodeColor(keyingElement.Attribute("keyColor").Value)
                };
                // Only polygonMask children become mask shapes; other names are skipped. Point
                // order in the file is the polygon's vertex order.
                if (frameElement.Element("maskObjects") != null) {
                    foreach (var maskShapeElement in frameElement.Element("maskObjects").Elements()) {
                        if (maskShapeElement.Name == "polygonMask") {
                            var maskPolygon = new PolygonMaskShape();
                            foreach (var maskPoint in maskShapeElement.Element("points").Elements("point"))
                                maskPolygon.Points.Add(DecodePoint(maskPoint.Attribute("coordinates").Value));
                            captureFrame.MaskShapes.Add(maskPolygon);
                        }
                    }
                }
                track.Frames.Add(captureFrame);
            }
            return track;
        }
        /// <summary>
        /// Times are tick counts read through long casts, so values past int range are kept.
        /// </summary>
        static AudioTrack ReadAudioTrack(Project project, XElement trackElement) {
            var track = new AudioTrack(Track.AllocId());
            foreach (XElement audioClipElement in trackElement.Elements("audioClip")) {
                var clipIndex = (int)audioClipElement.Attribute("clipIndex");
                // A clipIndex outside ImportedAudio drops the clip without error; for example,
                // clipIndex 3 with three imported files adds nothing.
                if (clipIndex >= 0 && clipIndex < project.ImportedAudio.Count) {
                    var clip = new Model.AudioClip(Model.AudioClip.AllocId()) {
                        Source = project.ImportedAudio[clipIndex],
                        StartTime = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("startTime"))),
                        SourceStart = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("sourceStart"))),
                        SourceLength = new Value<TimeSpan>(TimeSpan.FromTicks((long)audioClipElement.Attribute("sourceLength"))),
                        Volume = (float)audioClipElement.Attribute("volume")
                    };
                    track.AudioClips.Add(clip);
                }
            }
            return track;
        }
        /// <summary>
        /// Reads the track's objects in order, then its groups, which reference objects by their
        /// position in track.Objects.
        /// </summary>
        static DrawingTrack ReadDrawingTrack(Project project, XElement trackElement) {
            var track = new DrawingTrack(Track.AllocId());
            track.Length.Current = (int)trackElement.Attribute("length");
            // An unknown element hits continue and is skipped.
            foreach (var objectElement in trackElement.Element("objects").Elements()) {
                // Stays null only until one of the known element names assigns it; the final else
                // skips the rest of the loop body for any other name.
                DrawingObject drawingObject = null;
                if (objectElement.Name == "rectangle") {
                    drawingObject = PathObject.CreateRectangle();
                } else if (objectElement.Name == "ellipse") {
                    drawingObject = new EllipseObject();
                } else if (objectElement.Name == "polygon") {
                    List<Point> pointList = new List<Point>();
                    var pointsElement = objectElement.Element("points");
                    foreach (var pointElement in pointsElement.Elements("point")) {
                        pointList.Add(DecodePoint(pointElement.Attribute("coordinates").Value));
                    }
                    // The first point becomes the start point and each later point a straight
                    // segment, so three points give two LinePathSegments; IsClosed is false, so
                    // the last point is not joined back to the first.
                    if (pointList.Count > 0) {
                        var pathObject = new PathObject();
                        pathObject.IsClosed = false;
                        pathObject.StartPoint = pointList[0];
                        for (int i = 1; i < pointList.Count; ++i) {
                            var segment = new LinePathSegment() { EndPoint = pointList[i] };
                            pathObject.Segments.Add(segment);
                        }
                        drawingObject = pathObject;
                    } else {
                        // No points: an empty path keeps the object's place for group indices.
                        drawingObject = new PathObject();
                    }
                } else if (objectElement.Name == "path") {
                    var pathObject = new PathObject();
                    var segmentsElement = objectElement.Element("segments");
                    // closed and startPoint are required attributes of segments; its children are
                    // read in order, and names other than lineSegment and bezierSegment add no
                    // segment.
                    pathObject.IsClosed = (bool)segmentsElement.Attribute("closed");
                    pathObject.StartPoint = DecodePoint(segmentsElement.Attribute("startPoint").Value);
                    foreach (var segmentElement in segmentsElement.Elements()) {
                        if (segmentElement.Name == "lineSegment") {
                            var segment = new LinePathSegment() { EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value) };
                            pathObject.Segments.Add(segment);
                        } else if (segmentElement.Name == "bezierSegment") {
                            var segment = new BezierPathSegment() {
                                EndPoint = DecodePoint(segmentElement.Attribute("endPoint").Value),
                                Control1 = DecodePoint(segmentElement.Attribute("control1").Value),
                                Control2 = DecodePoint(segmentElement.Attribute("control2").Value),
                            };
                            pathObject.Segments.Add(segment);
                        }
                    }
                    drawingObject = pathObject;
                } else if (objectElement.Name == "text") {
                    // Needs both content and fontFamily elements; FontFamily is an existing value
                    // object whose Current is set through the nested initializer.
                    drawingObject = new TextObject() {
                        Text = objectElement.Element("content").Value,
                        FontFamily = { Current = objectElement.Element("fontFamily").Value }
                    };
                } else continue;


                // startFrame and frameSpan are optional; when missing, the object's defaults
                // remain.
                var startFrameElement = objectElement.Element("startFrame");
                if (startFrameElement != null)
                    drawingObject.StartFrame = int.Parse(startFrameElement.Value);

                var frameSpanElement = objectElement.Element("frameSpan");
                if (frameSpanElement != null)
                    drawingObject.FrameSpan = int.Parse(frameSpanElement.Value);

                // A line element turns the outline on with its thickness and color; without it,
                // HasLine is set to false explicitly.
                var lineElement = objectElement.Element("line");
                if (lineElement != null) {
                    drawingObject.HasLine.Current = true;
                    drawingObject.LineWidth.Current = (double)lineElement.Attribute("thickness");
                    drawingObject.LineColor.Current = DecodeColor((string)lineElement.Attribute("color"));
                } else {
                    drawingObject.HasLine.Current = false;
                }

                var fillElement = objectElement.Element("fill");
                // Reset to None first so that a missing fill element, or one with neither color
                // nor imageIndex, means no fill. If both attributes are present, color wins.
                drawingObject.FillType.Current = FillType.None;
                if (fillElement != null) {
                    if (fillElement.Attribute("color") != null) {
                        drawingObject.FillType.Current = FillType.Color;
                        drawingObject.FillColor.Current = DecodeColor((string)fillElement.Attribute("color"));
                    } else if (fillElement.Attribute("imageIndex") != null) {
                        drawingObject.FillType.Current = FillType.Image;
                        var imageIndex = (int)fillElement.Attribute("imageIndex");
                        // An out-of-range imageIndex keeps FillType.Image but leaves ImageResource
                        // unset.
                        if (imageIndex >= 0 && imageIndex < project.ImportedDrawingImages.Count) {
                            drawingObject.ImageResource.Current = project.ImportedDrawingImages[imageIndex];
                        }
                    }
                }

                // keyframes is read without a presence check, so every object element needs one,
                // even if it is empty.
                var keyFramesElement = objectElement.Element("keyframes");
                foreach (XElement keyFrameElement in keyFramesElement.Elements("keyframe")) {
                    int frameIdx = (int)keyFrameElement.Attribute("frame");
                    // position and scale are required "x,y" pairs; rotation and skew are set only
                    // when present.
                    var keyFrame = new DrawingKeyFrame() {
                        Position = DecodeVector((string)keyFrameElement.Attribute("position")),
                        Scale = DecodeVector((string)keyFrameElement.Attribute("scale")),
                    };
                    if (keyFrameElement.Attribute("rotation") != null) {
                        keyFrame.Rotation = (double)keyFrameElement.Attribute("rotation");
                    }
                    if (keyFrameElement.Attribute("skew") != null) {
                        keyFrame.Skew = (double)keyFrameElement.Attribute("skew");
                    }
                    // Keyed by the frame attribute, so the keyframe is tied to that frame number.
                    drawingObject.KeyFrames.Add(frameIdx, keyFrame);
                }

                track.Objects.Add(drawingObject);
            }
            // Groups come after all objects so their indices can resolve; each top-level group
            // element's subtree is read recursively by ReadDrawingGroup.
            if (trackElement.Element("groups") != null) {
                foreach (var groupElement in trackElement.Element("groups").Elements()) {
                    track.Groups.Add(ReadDrawingGroup(track, groupElement));
                }
            }
            return track;
        }
        /// <summary>
        /// Both groups and objects children must exist, even if empty. Nested groups are read
        /// depth-first, then each objects child is an integer index into track.Objects; with four
        /// objects, index 4 or -1 is skipped. Only a reference is added, so one object may appear
        /// in several groups.
        /// </summary>
        static DrawingGroup ReadDrawingGroup(DrawingTrack track, System.Xml.Linq.XElement groupElement) {
            var group = new DrawingGroup();
            foreach (XElement childGroupElement in groupElement.Element("groups").Elements()) {
                group.Groups.Add(ReadDrawingGroup(track, childGroupElement));
            }
            foreach (XElement childObjectIndexElement in groupElement.Element("objects").Elements()) {
                int index = (int)childObjectIndexElement;
                if (index >= 0 && index < track.Objects.Count) {
                    group.DrawingObjects.Add(track.Objects[index]);
                }
            }
            return group;
        }
        /// <summary>
        /// Unlike the audio reader, resourceIndex is not range-checked here. Times are long tick
        /// counts, as the writer stores them.
        /// </summary>
        static VideoTrack ReadVideoTrack(Project project, XElement trackElement) {
            var track = new VideoTrack(Track.AllocId());
            // Each videoClip becomes a row with a fresh id from VideoTrack.AllocID and the
            // resource at resourceIndex in project.ImportedVideo.
            foreach (XElement clipElem in trackElement.Elements("videoClip")) {
                var resourceIndex = (int)clipElem.Attribute("resourceIndex");
                var startTime = TimeSpan.FromTicks((long)clipElem.Attribute("startTime"));
                var sourceStart = TimeSpan.FromTicks((long)clipElem.Attribute("sourceStart"));
                var length = TimeSpan.FromTicks((long)clipElem.Attribute("length"));
                var clipId = VideoTrack.AllocID(); 
                var resource = project.ImportedVideo[resourceIndex];
                track.Clips.Insert(new { Id = clipId, Resource = resource, StartTime = startTime, SourceStart = sourceStart, Length = length });
            }
            return track;
        }
        /// <summary>
        /// Each handled title element gets one id from MyTitlesTrack.AllocID, used for two rows: a
        /// common row in track.Clips with type and start time, and a row in ScrollUpTable,
        /// CenteredTable or SubtitlesTable with the rest. Element names other than the three
        /// handled add nothing.
        /// </summary>
        static MyTitlesTrack ReadTitlesTrack(Project project, XElement trackElement) {
            var track = new MyTitlesTrack(Track.AllocId(), project);
            foreach (XElement clipElem in trackElement.Elements()) {
                if (clipElem.Name == "scrollUpTitles") {
                    int clipId = MyTitlesTrack.AllocID();
                    var startTime = TimeSpan.FromTicks((long)clipElem.Attribute("startTime"));
                    string titleText = clipElem.Element("text").Value;
                    string fontName = clipElem.Element("fontFamily").Value;
                    var linesPerSecond = (double)clipElem.Element("linesPerSecond");
                    var linesPerScreen = (double)clipElem.Element("linesPerScreen");
                    // Text color defaults to white when textColor is absent; the other two title
                    // kinds do the same.
                    var textColor = Colors.White;
                    if (clipElem.Element("textColor") != null)
                        textColor = DecodeColor((string)clipElem.Element("textColor"));
                    track.Clips.Insert(new { Id = clipId, Type = TitlesClipType.ScrollUp, StartTime = startTime });
                    track.ScrollUpTable.Insert(new { Id = clipId, LinesPerScreen = linesPerScreen, LinesPerSecond = linesPerSecond, FontName = fontName, Text = titleText, TextColor = textColor });
                } else if (clipElem.Name == "centeredTitles") {
                    int clipId = MyTitlesTrack.AllocID();
                    var startTime = TimeSpan.FromTicks((long)clipElem.Attribute("startTime"));
                    string titleText = clipElem.Element("text").Value;
                    string fontName = clipElem.Element("fontFamily").Value;
                    // Commas are turned into dots before invariant parsing, so "12,5" and "12.5"
                    // both give 12.5.
                    var fontHeight = double.Parse(clipElem.Element("fontHeight").Value.Replace(',', '.'), Inv);
                    // duration, like startTime, is a tick count read as long.
                    var duration = TimeSpan.FromTicks((long)clipElem.Element("duration"));
                    var textColor = Colors.White;
                    if (clipElem.Element("textColor") != null)
                        textColor = DecodeColor((string)clipElem.Element("textColor"));
                    track.Clips.Insert(new { Id = clipId, Type = TitlesClipType.Centered, StartTime = startTime });
                    track.CenteredTable.Insert(new { Id = clipId, FontHeight = fontHeight, Duration = duration, FontName = fontName, Text = titleText, TextColor = textColor });
                } else if (clipElem.Name == "subtitles") {
                    int clipId = MyTitlesTrack.AllocID();
                    var startTime = TimeSpan.FromTicks((long)clipElem.Attribute("startTime"));
                    string titleText = clipElem.Element("text").Value;
                    string fontName = clipElem.Element("fontFamily").Value;
                    // Here the XElement cast parses fontHeight with XML number rules, so only a
                    // dot separator is accepted, unlike the centered-titles branch.
                    var fontHeight = (double)clipElem.Element("fontHeight");
                    var duration = TimeSpan.FromTicks((long)clipElem.Element("duration"));
                    var textColor = Colors.White;
                    if (clipElem.Element("textColor") != null)
                        textColor = DecodeColor((string)clipElem.Element("textColor"));
                    track.Clips.Insert(new { Id = clipId, Type = TitlesClipType.Subtitles, StartTime = startTime });
                    track.SubtitlesTable.Insert(new { Id = clipId, FontHeight = fontHeight, Duration = duration, FontName = fontName, Text = titleText, TextColor = textColor });
                }
            }
            return track;
        }

    }
}
