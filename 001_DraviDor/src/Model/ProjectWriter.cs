/*
 * Saves a project as an indented UTF-8 XML document named project.xml in the project folder.
 * SaveProject writes counters, aspect ratio, fps, view state, imported resource lists, per-clip
 * transitions and clips into a temporary file, then replaces the real file with it. Each clip's
 * tracks go through WriteLayers, which picks a writer by the track's runtime type. Tracks refer to
 * imported audio, video and drawing images by position in the project's lists, and to drawing
 * objects by position in the track's object list. Numbers are formatted with the invariant
 * culture, so the output does not depend on the user's locale.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Xml;

using Relational2;


using System.Collections.Generic;
using System.Linq;
using DraviDor;

namespace DraviDor.Model {
    public static class ProjectWriter {
        #region constants
        /// <summary>
        /// Appended to "project.xml", so the file is first written as project.xml.tmp in the same
        /// folder and renamed only after the whole document has been written.
        /// </summary>
        const string TempExtension = ".tmp";
        #endregion

        #region methods
        /// <summary>
        /// Writes the root element and its sections in a fixed order: counters, view state,
        /// imported resources, transitions and then clips. activeClip may be null or may not belong
        /// to the project; in either case no active index is stored.
        /// </summary>
        public static void SaveProject(Project project, Clip activeClip) {
            // With the invariant culture, a value such as 29.97 is written as "29.97" even where
            // the user's locale would use a decimal comma.
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            // the entire saving part of the project should be an atomic operation (either it succeeds or nothing changes) to
            // prevent crashing on I/O intensive areas of code
            // we do this by writing all the data to a temporary file and only after all data has been correctly written, this file is
            // renamed to the proper file name which overwrites any old ones (to prevent interruptions leaving two project xml files)
            string tempProjectFileName = Path.Combine(project.Folder, "project.xml" + TempExtension);

            // set up XML writer
            XmlWriterSettings projectFileWriterSettings = new XmlWriterSettings();
            // Newlines inside text are replaced with Environment.NewLine, and nesting is indented
            // with tabs, so the saved file stays readable.
            projectFileWriterSettings.Encoding = System.Text.Encoding.UTF8;
            projectFileWriterSettings.NewLineHandling = NewLineHandling.Replace;
            projectFileWriterSettings.NewLineChars = Environment.NewLine;
            projectFileWriterSettings.Indent = true;
            projectFileWriterSettings.IndentChars = "\t";

            // The writer targets the temporary path, so an exception thrown before the rename
            // leaves any existing project.xml unchanged.
            XmlWriter writer = XmlWriter.Create(tempProjectFileName, projectFileWriterSettings);

            // start writing xml
            writer.WriteStartElement("ica2Project");
            writer.WriteAttributeString("formatVersion", "2");

            writer.WriteAttributeString("userSaved", project.UserSaved.ToString(formatProvider));

            writer.WriteElementString("frameCounter", project.FrameCounter.ToString(formatProvider));
            writer.WriteElementString("recordingCounter", project.RecordingCounter.ToString(formatProvider));

            // The aspect ratio is encoded by ProjectEncoding.EncodeAspect rather than written as a
            // number.
            writer.WriteElementString("aspectRatio", ProjectEncoding.EncodeAspect(project.AspectRatio.Current));
            writer.WriteElementString("fps", project.Fps.Current.ToString(formatProvider));

            // view state
            writer.WriteStartElement("viewState");

            // active clip
            if (activeClip != null && project.Clips.Contains(activeClip)) {
                // Only reached when the clip is in the list, so IndexOf returns a real position.
                // For example, the third clip is stored as 2.
                int activeClipIndex = project.Clips.IndexOf(activeClip);

                writer.WriteElementString("activeClipIndex", activeClipIndex.ToString(formatProvider));
            }

            // Closes viewState. The element is written even when it is empty because no active
            // clip was stored.
            writer.WriteEndElement();

            // imported resources
            writer.WriteStartElement("importedAudio");

            // The order of these audioFile elements is the numbering that the clipIndex attribute
            // in audio tracks uses, so this list must be written in project.ImportedAudio order.
            foreach (AudioProjectResource resource in project.ImportedAudio) {
                writer.WriteStartElement("audioFile");
                writer.WriteAttributeString("relativePath", resource.RelativePath);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement("importedVideo");

            // Video resources are written in project.ImportedVideo order, which is the numbering
            // for resourceIndex in video tracks.
            foreach (ProjectResource resource in project.ImportedVideo) {
                writer.WriteStartElement("resource");
                writer.WriteAttributeString("relativePath", resource.RelativePath);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement("importedDrawingImages");

            // Image files are listed in project.ImportedDrawingImages order, which is the
            // numbering for imageIndex in drawing fills.
            foreach (ProjectResource resource in project.ImportedDrawingImages) {
                writer.WriteStartElement("file");
                writer.WriteAttributeString("relativePath", resource.RelativePath);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();


            // write transitions
            writer.WriteStartElement("transitions");
            // Both colors are fixed to black and written as RGB only. Colors.Black encodes as
            // "#000000".
            writer.WriteAttributeString("startColor", EncodeColorRgb(Colors.Black));
            writer.WriteAttributeString("endColor", EncodeColorRgb(Colors.Black));

            // The beforeClip attribute is the clip's position in project.Clips, the same order in
            // which the clips section below is written. A transition is therefore tied to the clip
            // that follows it by index.
            for (int i = 0; i < project.Clips.Count; i++) {
                Clip clip = project.Clips[i];
                // Only these three transition types produce an element. Any other IntroTransition
                // value writes nothing for that clip.
                switch (clip.IntroTransition.Current) {
                    case TransitionType.Crossfade:
                        writer.WriteStartElement("crossfade");
                        writer.WriteAttributeString("beforeClip", i.ToString(formatProvider));

                        // The duration is stored as a raw tick count. A clip at index 2 with a
                        // crossfade of 5000000 ticks gives crossfade beforeClip="2"
                        // duration="5000000".
                        writer.WriteAttributeString("duration", clip.IntroTransitionDuration.Ticks.ToString(formatProvider));

                        writer.WriteEndElement();
                        break;
                    case TransitionType.WipeLeftToRight:
                        writer.WriteStartElement("wipeLeftToRight");
                        writer.WriteAttributeString("beforeClip", i.ToString(formatProvider));

                        writer.WriteAttributeString("duration", clip.IntroTransitionDuration.Ticks.ToString(formatProvider));

                        writer.WriteEndElement();

                        break;
                    case TransitionType.WipeRightToLeft:
                        writer.WriteStartElement("wipeRightToLeft");
                        writer.WriteAttributeString("beforeClip", i.ToString(formatProvider));

                        writer.WriteAttributeString("duration", clip.IntroTransitionDuration.Ticks.ToString(formatProvider));

                        writer.WriteEndElement();
                        break;
                }
            }

            writer.WriteEndElement();



            // write clips
            writer.WriteStartElement("clips");

            foreach (Clip clip in project.Clips) {
                writer.WriteStartElement("clip");

                // The clip name goes into an attribute, so XmlWriter escapes any quotes or angle
                // brackets it contains.
                writer.WriteAttributeString("name", clip.Name.Current);
                writer.WriteAttributeString("frameCounter", clip.FrameCounter.ToString(formatProvider));

                // The background color is written with alpha, unlike the RGB-only transition
                // colors.
                writer.WriteElementString("backgroundColor", EncodeColor(clip.BackgroundColor.Current));
                writer.WriteElementString("frameMultiplier", clip.FrameMultiplier.Current.ToString(formatProvider));

                // All tracks of the clip are nested inside this clip element, under a single
                // tracks element.
                WriteLayers(writer, project, clip);

                writer.WriteEndElement(); // </clip>
            }

            writer.WriteEndElement();

            // Closes the root. Every WriteStartElement above must be matched before this point, or
            // the document ends up nested wrongly.
            writer.WriteEndElement(); // </ica2Project>

            // The writer must be flushed and closed so that all content is on disk and the file
            // handle is released before the temporary file is moved.
            writer.Flush();
            writer.Close();

            string projectFileName = Path.Combine(project.Folder, "project.xml");

            // File.Move does not overwrite an existing target, so the old project.xml is deleted
            // first.
            if (File.Exists(projectFileName)) {
                File.Delete(projectFileName);
            }

            File.Move(tempProjectFileName, projectFileName);
        }
        #endregion

        // this section of the file contains methods that write the xml data structure onto disk using the base library
        #region projectWriting
        static string EncodeColor(Color color) {
            // Alpha comes first, as in WPF color strings. A=255, R=16, G=32, B=0 gives
            // "#FF102000".
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }
        static string EncodeColorRgb(Color color) {
            // Alpha is dropped. The same color as above gives "#102000".
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
        static string EncodeVector(Vector vector) {
            // Comma plus space separates the components. The vector (1.5, -2) gives "1.5, -2".
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", vector.X, vector.Y);
        }
        static string EncodePoint(Point point) {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", point.X, point.Y);
        }

        /// <summary>
        /// Tracks are written in clip.Tracks order. The first type test that matches decides the
        /// writer, and a track matching none of the tests is left out of the file.
        /// </summary>
        static void WriteLayers(XmlWriter writer, Project project, Clip clip) {
            writer.WriteStartElement("tracks");

            foreach (Track track in clip.Tracks) {
                if (track is StopMotionTrack) {
                    WriteStopMotionTrack(writer, (StopMotionTrack)track);
                } else if (track is AudioTrack) {
                    WriteAudioTrack(writer, project, (AudioTrack)track);
                } else if (track is DrawingTrack) {
                    WriteDrawingTrack(writer, project, (DrawingTrack)track);
                } else if (track is VideoTrack) {
                    WriteVideoTrack(writer, project, (VideoTrack)track);
                } else if (track is MyTitlesTrack) {
                    WriteTitlesTrack(writer, project, (MyTitlesTrack)track);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Each frame stores its image paths, optional apertures, transform, chroma key settings
        /// and mask shapes.
        /// </summary>
        static void WriteStopMotionTrack(XmlWriter writer, StopMotionTrack smTrack) {
            IFormatProvider fp = CultureInfo.InvariantCulture;

            writer.WriteStartElement("stopMotionTrack");

            writer.WriteStartElement("frames");

            foreach (Frame frame in smTrack.Frames) {
                writer.WriteStartElement("frame");
                writer.WriteAttributeString("rawImagePath", frame.RawImagePath);
                // The attribute name is "previewPathPath", and a reader must look for that exact
                // spelling.
                writer.WriteAttributeString("previewPathPath", frame.PreviewPath);
                writer.WriteAttributeString("thumbnailPath", frame.ThumbnailPath);

                // The apertures element appears only if at least one aperture has a value. Within
                // it, the clean aperture is written before the production aperture.
                if (frame.ProductionAperture.HasValue || frame.CleanAperture.HasValue) {
                    writer.WriteStartElement("apertures");
                    if (frame.CleanAperture.HasValue) {
                        writer.WriteStartElement("cleanAperture");
                        // The aperture's width and height are packed into a Vector so they can
                        // share the "x, y" text form, for example "1920, 1080".
                        Vector v = new Vector(frame.CleanAperture.Value.Width, frame.CleanAperture.Value.Height);
                        writer.WriteAttributeString("size", EncodeVector(v));

                        writer.WriteEndElement();
                    }
                    if (frame.ProductionAperture.HasValue) {
                        writer.WriteStartElement("productionAperture");
                        Vector v = new Vector(frame.ProductionAperture.Value.Width, frame.ProductionAperture.Value.Height);
                        writer.WriteAttributeString("size", EncodeVector(v));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                // The transform is written through its own parameterless ToString, not through the
                // invariant format provider used elsewhere.
                writer.WriteElementString("transform", frame.FrameTransform.ToString());

                var chromaKey = frame.ChromaKeySettings.Current;

                // The chroma key settings are written for every frame, whether or not the key is
                // enabled. The key color keeps its alpha channel.
                writer.WriteStartElement("chromaKeySettings");
                writer.WriteAttributeString("enabled", chromaKey.Enabled.ToString(fp));
                writer.WriteAttributeString("tolerance", chromaKey.Tolerance.ToString(fp));
                writer.WriteAttributeString("smoothing", chromaKey.Smoothing.ToString(fp));
                writer.WriteAttributeString("keyColor", EncodeColor(chromaKey.Color));
                writer.WriteEndElement();

                writer.WriteStartElement("maskObjects");

                // Only polygon masks are written. Other mask shape types are passed over, so
                // maskObjects can be empty.
                foreach (MaskShape mask in frame.MaskShapes) {
                    if (mask is PolygonMaskShape) {
                        writer.WriteStartElement("polygonMask");

                        writer.WriteStartElement("points");
                        foreach (Point p in ((PolygonMaskShape)mask).Points) {
                            writer.WriteStartElement("point");
                            writer.WriteAttributeString("coordinates", EncodePoint(p));
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        /// <summary>
        /// Each audio clip refers to its source by index into the project's imported audio and
        /// stores its timing as tick counts.
        /// </summary>
        public static void WriteAudioTrack(XmlWriter writer, Project project, AudioTrack track) {
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            writer.WriteStartElement("audioTrack");

            foreach (AudioClip clip in track.AudioClips) {
                writer.WriteStartElement("audioClip");

                // The source is looked up by position in project.ImportedAudio. That position
                // matches the order of the audioFile elements written by SaveProject.
                writer.WriteAttributeString("clipIndex", project.ImportedAudio.IndexOf(clip.Source).ToString());

                writer.WriteAttributeString("startTime", clip.StartTime.Current.Ticks.ToString(formatProvider));
                writer.WriteAttributeString("sourceStart", clip.SourceStart.Current.Ticks.ToString(formatProvider));
                writer.WriteAttributeString("sourceLength", clip.SourceLength.Current.Ticks.ToString(formatProvider));
                writer.WriteAttributeString("volume", clip.Volume.ToString(formatProvider));

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Each drawing object opens an element named after its kind and writes its kind-specific
        /// data. The shared part after the type tests then adds timing, line, fill and keyframes,
        /// and closes that element.
        /// </summary>
        public static void WriteDrawingTrack(XmlWriter writer, Project project, DrawingTrack track) {
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            writer.WriteStartElement("drawingTrack");

            writer.WriteAttributeString("length", track.Length.Current.ToString(formatProvider));

            writer.WriteStartElement("objects");

            foreach (DrawingObject obj in track.Objects) {
                if (obj is PathObject) {
                    // The path element stays open past the segments element. It is closed by the
                    // shared WriteEndElement at the end of the loop body.
                    PathObject path = (PathObject)obj;

                    writer.WriteStartElement("path");

                    writer.WriteStartElement("segments");

                    // The start point and the closed flag are attributes of segments, not of path,
                    // so they must be written before any child segment element.
                    writer.WriteAttributeString("startPoint", EncodePoint(path.StartPoint));
                    writer.WriteAttributeString("closed", path.IsClosed.ToString(formatProvider));

                    foreach (DrawingPathSegment segment in path.Segments) {
                        // Line segments store only an end point, and Bezier segments add two
                        // control points. Other segment types are not written.
                        if (segment is LinePathSegment) {
                            writer.WriteStartElement("lineSegment");

                            writer.WriteAttributeString("endPoint", EncodePoint(segment.EndPoint));

                            writer.WriteEndElement();
                        } else if (segment is BezierPathSegment) {
                            writer.WriteStartElement("bezierSegment");

                            writer.WriteAttributeString("endPoint", EncodePoint(segment.EndPoint));
                            writer.WriteAttributeString("control1", EncodePoint(((BezierPathSegment)segment).Control1));
                            writer.WriteAttributeString("control2", EncodePoint(((BezierPathSegment)segment).Control2));

                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();
                } else if (obj is EllipseObject) {
                    // Ellipses have no data of their own. The open element only receives the
                    // shared properties below.
                    writer.WriteStartElement("ellipse");
                } else if (obj is TextObject) {
                    writer.WriteStartElement("text");

                    writer.WriteElementString("content", ((TextObject)obj).Text);
                    writer.WriteElementString("fontFamily", ((TextObject)obj).FontFamily.Current);
                } else {
                    // Objects of any other type are skipped before an element is opened, so the
                    // closing WriteEndElement below stays balanced.
                    continue;
                }


                writer.WriteElementString("startFrame", obj.StartFrame.ToString(formatProvider));
                writer.WriteElementString("frameSpan", obj.FrameSpan.ToString(formatProvider));

                if (obj.HasLine.Current) {
                    writer.WriteStartElement("line");

                    writer.WriteAttributeString("thickness", obj.LineWidth.Current.ToString(formatProvider));
                    writer.WriteAttributeString("color", EncodeColor(obj.LineColor.Current));

                    writer.WriteEndElement();
                }

                // A color fill stores a color, and an image fill stores the image's position in
                // project.ImportedDrawingImages. Any other fill type writes no fill element.
                if (obj.FillType.Current == FillType.Color) {
                    writer.WriteStartElement("fill");

                    writer.WriteAttributeString("color", EncodeColor(obj.FillColor.Current));

                    writer.WriteEndElement();
                } else if (obj.FillType.Current == FillType.Image) {
                    writer.WriteStartElement("fill");

                    writer.WriteAttributeString("imageIndex", project.ImportedDrawingImages.IndexOf(obj.ImageResource.Current).ToString(formatProvider));

                    writer.WriteEndElement();
                }


                writer.WriteStartElement("keyframes");

                // The dictionary key is the frame number. Each keyframe stores position and scale
                // as "x, y" text, and rotation and skew as plain numbers.
                foreach (KeyValuePair<int, DrawingKeyFrame> keyFrame in obj.KeyFrames) {
                    writer.WriteStartElement("keyframe");

                    writer.WriteAttributeString("frame", keyFrame.Key.ToString(formatProvider));

                    writer.WriteAttributeString("position", EncodeVector(keyFrame.Value.Position));
                    writer.WriteAttributeString("scale", EncodeVector(keyFrame.Value.Scale));
                    writer.WriteAttributeString("rotation", keyFrame.Value.Rotation.ToString(formatProvider));
                    writer.WriteAttributeString("skew", keyFrame.Value.Skew.ToString(formatProvider));

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteEndElement();
            }


            writer.WriteEndElement(); // </objects>

            writer.WriteStartElement("groups");


            // Groups form a tree, and each top-level group is written recursively by WriteGroup.
            foreach (DrawingGroup group in track.Groups) {
                WriteGroup(writer, track, group);
            }

            writer.WriteEndElement(); // </groups>


            writer.WriteEndElement(); // </drawingTrack>
        }

        /// <summary>
        /// Writes the nested groups first and then the member objects. A member object is stored as
        /// its position in track.Objects, so an object appearing in several groups is written once
        /// and referenced by index.
        /// </summary>
        public static void WriteGroup(XmlWriter writer, DrawingTrack track, DrawingGroup group) {
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            writer.WriteStartElement("group");

            writer.WriteStartElement("groups");

            foreach (DrawingGroup subGroup in group.Groups) {
                // The recursion follows the group tree and ends at groups with no subgroups.
                WriteGroup(writer, track, subGroup);
            }

            writer.WriteEndElement();

            writer.WriteStartElement("objects");

            foreach (DrawingObject obj in group.DrawingObjects) {
                // This index counts positions in track.Objects, the same list that the objects
                // loop in WriteDrawingTrack walks.
                writer.WriteElementString("objectIndex", track.Objects.IndexOf(obj).ToString(formatProvider));
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Video clips are read as dynamic tuples, so the members resource, startTime, sourceStart
        /// and length are resolved at run time. A wrong member name fails only when this runs.
        /// </summary>
        public static void WriteVideoTrack(XmlWriter writer, Project project, VideoTrack track) {
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            writer.WriteStartElement("videoTrack");

            foreach (dynamic c in track.Clips.Tuples) {
                writer.WriteStartElement("videoClip");

                // The resource is stored as its position in project.ImportedVideo, which matches
                // the order of the resource elements in importedVideo.
                writer.WriteAttributeString("resourceIndex", project.ImportedVideo.IndexOf(c.resource).ToString(formatProvider));

                writer.WriteAttributeString("startTime", c.startTime.Ticks.ToString(formatProvider));
                writer.WriteAttributeString("sourceStart", c.sourceStart.Ticks.ToString(formatProvider));
                writer.WriteAttributeString("length", c.length.Ticks.ToString(formatProvider));

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Titles are written grouped by kind: all scroll-up titles, then centered titles, then
        /// subtitles. Each loop joins track.Clips with one kind's table to get the start time
        /// together with that kind's own fields.
        /// </summary>
        public static void WriteTitlesTrack(XmlWriter writer, Project project, MyTitlesTrack track) {
            IFormatProvider formatProvider = CultureInfo.InvariantCulture;

            writer.WriteStartElement("titlesTrack");

            foreach (var c in track.Clips.Join(track.ScrollUpTable).Tuples) {
                writer.WriteStartElement("scrollUpTitles");

                writer.WriteAttributeString("startTime", c.startTime.Ticks.ToString(formatProvider));
                writer.WriteElementString("text", c.text);
                writer.WriteElementString("fontFamily", c.fontFamily);
                // Scroll-up titles store lines per second and lines per screen instead of a
                // duration and a font height.
                writer.WriteElementString("linesPerSecond", c.linesPerSecond.ToString(formatProvider));
                writer.WriteElementString("linesPerScreen", c.linesPerScreen.ToString(formatProvider));
                // Title colors are written as RGB only, so any alpha in textColor is lost.
                writer.WriteElementString("textColor", EncodeColorRgb(c.textColor));

                writer.WriteEndElement();
            }

            foreach (var c in track.Clips.Join(track.CenteredTable).Tuples) {
                writer.WriteStartElement("centeredTitles");

                // Centered titles and subtitles share the same field layout and differ only in
                // their element name and source table.
                writer.WriteAttributeString("startTime", c.startTime.Ticks.ToString(formatProvider));
                writer.WriteElementString("text", c.text);
                writer.WriteElementString("fontFamily", c.fontFamily);
                writer.WriteElementString("duration", c.duration.Ticks.ToString(formatProvider));
                writer.WriteElementString("fontHeight", c.fontHeight.ToString(formatProvider));
                writer.WriteElementString("textColor", EncodeColorRgb(c.textColor));

                writer.WriteEndElement();
            }

            foreach (var c in track.Clips.Join(track.SubtitlesTable).Tuples) {
                writer.WriteStartElement("subtitles");

                writer.WriteAttributeString("startTime", c.startTime.Ticks.ToString(formatProvider));
                writer.WriteElementString("text", c.text);
                writer.WriteElementString("fontFamily", c.fontFamily);
                // The duration is written as a tick count, like every other time value in this
                // file.
                writer.WriteElementString("duration", c.duration.Ticks.ToString(formatProvider));
                writer.WriteElementString("fontHeight", c.fontHeight.ToString(formatProvider));
                writer.WriteElementString("textColor", EncodeColorRgb(c.textColor));

                writer.WriteEndElement();
            }

            writer.WriteEndElement(); // </titlesTrack>
        }

        #endregion
    }
}
