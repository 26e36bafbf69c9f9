/*
 * Each comparison falls through three tiers, encoding, then size distance, then quality distance,
 * with a later tier read only when the earlier one ties; a negative result puts x before y.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OnvifMedia.Media;

namespace OnvifMedia
{
    /// <summary>
    /// Orders encoder configurations best first: the wanted encoding before any other, then the
    /// resolution nearest the wanted size, then the quality nearest the wanted one.
    /// </summary>
    public class VideoEncoderConfigurationComparer : IComparer<VideoEncoderConfiguration>
    {
        private VideoEncoding encoding;
        private Size size;
        private float quality;

        public VideoEncoderConfigurationComparer(VideoEncoding encoding, Size size, float quality)
        {
            this.encoding = encoding;
            this.size = size;
            this.quality = quality;
        }

        public int Compare(VideoEncoderConfiguration x, VideoEncoderConfiguration y)
        {
            // Since false sorts before true, a configuration with the wanted encoding yields false
            // here and ranks ahead.
            int result = (x.Encoding != encoding).CompareTo(y.Encoding != encoding);
            if (result == 0)
                result = SizeDistance(x).CompareTo(SizeDistance(y));
            if (result == 0)
                result = Math.Abs(x.Quality - quality).CompareTo(Math.Abs(y.Quality - quality));
            return result;
        }

        private int SizeDistance(VideoEncoderConfiguration configuration)
        {
            // A configuration without a resolution ranks behind every sized one of the same
            // encoding.
            if (configuration.Resolution == null)
                return int.MaxValue;
            // Width and height gaps are summed: wanting 1920x1080, a 1280x720 configuration scores
            // 640 + 360 = 1000.
            return Math.Abs(configuration.Resolution.Width - size.Width) + Math.Abs(configuration.Resolution.Height - size.Height);
        }
    }
}
