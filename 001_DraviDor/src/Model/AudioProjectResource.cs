/*
 * Treats a project file as audio, picking its format from the file extension and reading its
 * playing length from the opened stream.
 */
using System;
using System.IO;
using AudioLib;

namespace DraviDor.Model
{
    public class AudioProjectResource : ProjectResource
    {
        public AudioProjectResource(Project project, string relativePath)
            : base(project, relativePath)
        {
        }

        public AudioType GetAudioType()
        {
            // Only a ".wav" extension, in any letter case, gives Wav; every other extension, or
            // none, falls through to Mp3.
            if (Path.GetExtension(AbsolutePath).ToLower() == ".wav")
                return AudioType.Wav;

            return AudioType.Mp3;
        }

        public TimeSpan? GetDuration()
        {
            // Callers get null both when opening or reading throws and when the inspector finds no
            // duration.
            try
            {
                using (var stream = OpenStream())
                {
                    var info = AudioFileInspector.ReadDuration(stream, GetAudioType());
                    return info.IsSome ? info.Value : (TimeSpan?)null;
                }
            }
            catch
            {
                return null;
            }
        }

        public bool FileExists()
        {
            return File.Exists(AbsolutePath);
        }
    }
}
