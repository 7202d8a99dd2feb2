/*
 * A captured frame: paths to its raw, preview and thumbnail images, optional aperture sizes,
 * chroma-key settings, capture transform, mask shapes and an id.
 */
using System.Collections.Generic;
using System.Windows;

using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	public class Frame
    {
        public string RawImagePath { get; private set; }
        public string PreviewPath { get; private set; }
        public string ThumbnailPath { get; private set; }

        public Size? CleanAperture { get; set; }
        public Size? ProductionAperture { get; set; }
		public Value<ChromaKeySettings> ChromaKeySettings { get; private set; }

        public CaptureFeedTransform FrameTransform { get; set; }
        
        public List<MaskShape> MaskShapes { get; private set; }

        public int FrameId { get; private set; }

        /// <summary>
        /// A static counter shared by all frames that starts at 11; the constructor takes the id as
        /// given and does not call AllocId.
        /// </summary>
        private static int nextId = 11;

        public static int AllocId()
        {
            return nextId++;
        }

        public Frame(string rawImagePath, string previewPath, string thumbPath, int frameId)
        {
            RawImagePath = rawImagePath;
            PreviewPath = previewPath;
            ThumbnailPath = thumbPath;
            FrameId = frameId;

            FrameTransform = CaptureFeedTransform.None;

            MaskShapes = new List<MaskShape>();
			// Each frame starts with its own Value that holds the application's default chroma-key
			// settings.
			ChromaKeySettings = new Value<ChromaKeySettings>(ApplicationDefaults.DefaultChromaKeySettings);
        }
    }
}
