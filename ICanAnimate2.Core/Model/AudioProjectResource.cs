/*
 * Represents a project audio file, picking wave or MP3 from its extension and reading its
 * duration, which is null when reading fails.
 */
using AudioLib;
using System;
using System.IO;

namespace ICanAnimate2.Model
{
    public class AudioProjectResource : ProjectResource
    {
        public AudioProjectResource(Project project, string relativePath)
            : base(project, relativePath)
        {
        }

        public AudioType GetAudioType()
        {
            string fileExtension = Path.GetExtension(AbsolutePath).ToLower();
            // Only ".wav", in any letter case, maps to Wave; every other extension, including
            // none, is treated as MP3.
            return fileExtension == ".wav" ? AudioType.Wave : AudioType.MP3;            
        }

		public TimeSpan? GetDuration()
		{
            TimeSpan? result = null;
			try {
			    using (var stream = this.OpenStream()) {
                    var option = AudioFileInspector.ReadDuration(stream, this.GetAudioType());
			        result = option.IsSome ? option.Value : (TimeSpan?)null;
                }
			} catch {
			    result = null;
			}
			return result;
		}
		
		public bool FileExists()
		{
			return File.Exists(this.AbsolutePath);
		}
    }
}
