/*
 * Holds one project's folder on disk together with its clips, imported resources, settings and
 * undo buffer. The constructor creates the folder if needed; frame captures, recordings and
 * imports then write files below it and keep their paths relative to it. FrameCounter and
 * RecordingCounter supply the numbers for new frame and recording file names and are advanced
 * after each new file. Clip deletion goes through the CommandBuffer as a reversible command, while
 * adding clips and importing resources change the collections directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DraviDor.ReactiveModel;
using AudioLib;
using XamlTranslate;

using OptionalBitmap = DraviDor.Utility.Option<System.Windows.Media.Imaging.BitmapImage>;
using Some_Bitmap = DraviDor.Utility.Some<System.Windows.Media.Imaging.BitmapImage>;
using None_Bitmap = DraviDor.Utility.None<System.Windows.Media.Imaging.BitmapImage>;

using OptionalFrame = DraviDor.Utility.Option<DraviDor.Model.Frame>;
using Some_Frame = DraviDor.Utility.Some<DraviDor.Model.Frame>;
using None_Frame = DraviDor.Utility.None<DraviDor.Model.Frame>;

namespace DraviDor.Model
{
    public class Project
    {
        public int ProjectId { get; private set; }
        public FrameImageCache ImageCache { get; private set; }

        public bool UserSaved { get; set; }
        public CommandBuffer CommandBuffer { get; private set; }

        public int FrameCounter { get; set; }
        public int RecordingCounter { get; set; }

        public Value<AspectRatio> AspectRatio { get; set; }
        public Value<double> Fps { get; set; }

        private ObservableCollection<Clip> clips = new ObservableCollection<Clip>();
        private ObservableCollection<ProjectResource> importedVideo = new ObservableCollection<ProjectResource>();
        private ObservableCollection<ProjectResource> importedDrawingImages = new ObservableCollection<ProjectResource>();

        public string ProjectName { get; private set; }
        public string Folder { get; private set; }
        public ObservableCollection<Clip> Clips { get { return clips; } }
        public ReactiveList<AudioProjectResource> ImportedAudio { get; private set; }
        public ObservableCollection<ProjectResource> ImportedVideo { get { return importedVideo; } }
        public ObservableCollection<ProjectResource> ImportedDrawingImages { get { return importedDrawingImages; } }

        public Project(string projectFolder, int projectId)
        {
            ProjectId = projectId;
            // The name is the folder's last part without any extension.
            ProjectName = Path.GetFileNameWithoutExtension(projectFolder);
            Folder = projectFolder;

            if (!Directory.Exists(projectFolder))
            {
                Directory.CreateDirectory(projectFolder);
            }

            this.UserSaved = false;
            this.RecordingCounter = 1;
            // Both counters start at 1, so the first frame is written as 00001.jpg and the first
            // recording as Recording 1.wav.
            this.FrameCounter = 1;
            this.CommandBuffer = new CommandBuffer();
            this.Fps = new Value<double>(ProjectDefaults.DefaultFps);
            this.AspectRatio = new Value<Model.AspectRatio>(Model.AspectRatio.Standard);
            this.ImportedAudio = new ReactiveList<AudioProjectResource>();
            this.ImageCache = new FrameImageCache(projectFolder);
        }

        private static String GetNewClipNameTemplate()
        {
            return TranslationManager.TranslateString("NewClipName") + " {0:000}";
        }

        public Clip CreateClip()
        {
            var template = GetNewClipNameTemplate();

            // This query is lazy, so each Contains check below re-reads the current clip names.
            var currentNames = Clips.Select(curClip => curClip.Name.Current);
            // Numbering starts at the clip count plus one and climbs past names already taken:
            // with two clips numbered 001 and 003, it tries 003, finds it taken, and settles on
            // 004.
            var clipNum = Clips.Count + 1;

            String finalName;
            do
            {
                finalName = String.Format(template, clipNum);
                clipNum++;
            }
            while (currentNames.Contains(finalName));

            // AddEmptyClip puts the clip into Clips first; a stop-motion track and an audio track
            // are then added, each with a freshly allocated id.
            var result = AddEmptyClip(finalName);
            
            result.Tracks.Add(new StopMotionTrack(Track.AllocId()));
            result.Tracks.Add(new AudioTrack(Track.AllocId()));

            return result;
        }

        public Clip AddEmptyClip(string newClipName)
        {
            var newClip = new Clip(this, this.CommandBuffer, newClipName);
            Clips.Add(newClip);
            return newClip;
        }

        public int GetDisplayFrameCount()
        {
            // The project length in frames is the sum of every clip's duration.
            return Clips.Sum(x => x.GetDurationInFrames());
        }

        public void DeleteClip(Clip clip)
        {
            // The index is taken before the command is applied, so reinsertion puts the clip back
            // where it was.
            var clipIndex = Clips.IndexOf(clip);
            this.CommandBuffer.Apply(new DelegateCommand(() =>
                {
                    Clips.Remove(clip);
                }, () =>
                {
                    Clips.Insert(clipIndex, clip);
                }));
        }
        
        /// <summary>
        /// Create three copies of this frame - one at preview resolution, one at thumbnail resolution, one at full resolution.
        /// </summary>
        public OptionalFrame CreateFrame(System.Drawing.Bitmap rawImage)
        {
            // The resized copies are disposed on leaving the using blocks, while rawImage belongs
            // to the caller and is not disposed here. An exception while resizing happens outside
            // the try and reaches the caller.
            using (var preview = ImageResizing.ResizeKeepAspect(rawImage, ProjectStructureConstants.PreviewImageBounds))
            using (var thumb = ImageResizing.ResizeKeepAspect(rawImage, ProjectStructureConstants.ThumbnailImageBounds))
            {
                try
                {
                    // All three files share one number; FrameCounter advances only after all three
                    // writes succeed, so a failed capture reuses the number, and the next try
                    // overwrites any partial files.
                    var index = this.FrameCounter;
                    var rawPath = WriteFrameImage(rawImage, FrameQuality.Raw, index);
                    var previewPath = WriteFrameImage(preview, FrameQuality.Preview, index);
                    var thumbPath = WriteFrameImage(thumb, FrameQuality.Thumb, index);

                    this.FrameCounter += 1;

                    var frame = new Frame(rawPath, previewPath, thumbPath, Frame.AllocId());
                    
                    return new Some_Frame(frame);
                }
                catch
                {
                    // Any exception from writing the files or building the frame becomes None
                    // instead of propagating.
                    return new None_Frame();
                }
            }
        }

        public RecordingAudioProjectResource CreateRecordingItem()
        {
            var audioDirectory = Path.Combine(this.Folder, "Imported Audio");
            if (!Directory.Exists(audioDirectory))
                Directory.CreateDirectory(audioDirectory);

            var filename = String.Format("Recording {0}.wav", RecordingCounter);
            this.RecordingCounter += 1;

            var relativePath = Path.Combine("Imported Audio", filename);

            // An empty file is created at once at the path the returned resource refers to.
            File.Create(Path.Combine(this.Folder, relativePath)).Dispose();

            return new RecordingAudioProjectResource(this, relativePath);
        }

        private ProjectResource ImportResource(string filePath, string importDir)
        {
            var targetDirectory = Path.Combine(this.Folder, importDir);
            if (!Directory.Exists(targetDirectory))
                Directory.CreateDirectory(targetDirectory);

            var filename = Path.GetFileName(filePath);
            // File.Copy below doesn't overwrite and throws if the target name exists, so the name
            // first goes through MakeUniqueFilename for the target folder.
            filename = FileHelpers.MakeUniqueFilename(targetDirectory, filename);

            var relativePath = Path.Combine(importDir, filename);
            var absoluteFilename = Path.Combine(this.Folder, relativePath);
            File.Copy(filePath, absoluteFilename);

            // Resources keep the path relative to the project folder.
            return new ProjectResource(this, relativePath);
        }

        public ProjectResource ImportDrawingImage(string sourceFilePath)
        {
            var item = ImportResource(sourceFilePath, "Imported Images");
            ImportedDrawingImages.Add(item);
            return item;
        }

        public Try<AudioProjectResource, string> ImportAudioClip(string sourceFilePath)
        {
            var item = ImportResource(sourceFilePath, "Imported Audio");
            var audioResource = new AudioProjectResource(this, item.RelativePath);
            // The file has already been copied before this check; only a readable file joins
            // ImportedAudio, and otherwise the error carries the source path.
            if (AudioLib.AudioFileInspector.IsFileReadable(audioResource.AbsolutePath))
            {
                ImportedAudio.Add(audioResource);
                return TryValue.Result<AudioProjectResource, string>(audioResource);
            }
            else
            {
                return TryValue.Error<AudioProjectResource, string>(sourceFilePath);
            }
        }

        public ProjectResource ImportVideoClip(string sourceFilePath)
        {
            var item = ImportResource(sourceFilePath, "Imported Video");
            ImportedVideo.Add(item);
            return item;
        }

        private String WriteFrameImage(System.Drawing.Bitmap image, FrameQuality quality, int frameNumber)
        {
            // Example: Preview quality and frame 42 give Frames\Preview Frames\00042.jpg, which is
            // returned as a relative path while the file is written under Folder.
            var path = String.Format(GetFramePathTemplate(quality), frameNumber);
            var absolutePath = System.IO.Path.Combine(this.Folder, path);
            var directory = System.IO.Path.GetDirectoryName(absolutePath);
            // Missing subfolders are created first, and FileMode.Create then replaces any existing
            // file of that name.
            if (!System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);
            // The stream is disposed even if Save throws.
            using var output = new System.IO.FileStream(absolutePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            image.Save(output, System.Drawing.Imaging.ImageFormat.Jpeg);
            output.Close();
            return path;
        }

        private static String GetFramePathTemplate(FrameQuality quality)
        {
            // Raw and Preview have their own folders, and every other quality maps to Thumbnails.
            return quality == FrameQuality.Raw ? "Frames\\Raw\\{0:00000}.jpg" : (quality == FrameQuality.Preview ? "Frames\\Preview Frames\\{0:00000}.jpg" : "Frames\\Thumbnails\\{0:00000}.jpg");
        }
    }
}
