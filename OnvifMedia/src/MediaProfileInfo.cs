/*
 * Holds one ONVIF media profile and presents its video encoder settings as simple properties for
 * COM callers. The getters read the wrapped Profile's VideoEncoderConfiguration and return empty
 * values when it is missing. The setters create that configuration on demand and change only the
 * local object, which Client.UpdateVideoEncoder later sends to the device. The options property,
 * loaded by Client.SetOptions and cleared by Client after encoder changes, drives the quality
 * scaling and the resolution choice. SelectBestResolution reads the resolution list for the
 * current encoding through reflection.
 */
using OnvifMedia.Media;
using System;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;

namespace OnvifMedia
{
    /// <summary>
    /// Registered for COM with a fixed Guid; COM callers reach it through IMediaProfileInfo.
    /// </summary>
    [ComVisible(true), ComDefaultInterface(typeof(IMediaProfileInfo))]
    [Guid("37df006a-6c1a-48df-afba-80002976532e")]
    public class MediaProfileInfo : IMediaProfileInfo
    {
        public Loging.Writer loger { get; set; }

        /// <summary>
        /// Device limits for the current encoder. While this is null, Quality passes raw device
        /// values and SelectBestResolution throws.
        /// </summary>
        public VideoEncoderConfigurationOptions options { get; set; }

        /// <summary>
        /// Gets the profile name.
        /// </summary>
        public string name
        {
            get
            {
                return mediaProfile.Name;
            }
        }

        /// <summary>
        /// Gets the profile token.
        /// </summary>
        public string token
        {
            get
            {
                return mediaProfile.token;
            }
        }

        /// <summary>
        /// Gets the video encoder configuration token.
        /// </summary>
        public string VideoEncoderConfigurationToken
        {
            get
            {
                // Empty string, not null, when the profile has no encoder.
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    return string.Empty;
                }

                return mediaProfile.VideoEncoderConfiguration.token;
            }
        }

        /// <summary>
        /// Gets or sets the video format.
        /// </summary>
        public VideoFormat VideoFormat
        {
            // Any encoding other than the three handled here reads as Unknown.
            get
            {
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    return VideoFormat.Unknown;
                }

                switch (mediaProfile.VideoEncoderConfiguration.Encoding)
                {
                    case VideoEncoding.JPEG:
                        return VideoFormat.JPEG;

                    case VideoEncoding.MPEG4:
                        return VideoFormat.MPEG4;

                    case VideoEncoding.H264:
                        return VideoFormat.H264;
                }

                return VideoFormat.Unknown;
            }

            set
            {
                // Unknown can't be written, since it names no encoding.
                if (!Enum.IsDefined(typeof(VideoFormat), value) || value == VideoFormat.Unknown)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    // Setting a format on a profile without an encoder creates a blank
                    // configuration locally; nothing reaches the device until UpdateVideoEncoder.
                    mediaProfile.VideoEncoderConfiguration = new VideoEncoderConfiguration();
                }

                switch (value)
                {
                    case VideoFormat.JPEG:
                        mediaProfile.VideoEncoderConfiguration.Encoding = VideoEncoding.JPEG;
                        break;

                    case VideoFormat.MPEG4:
                        mediaProfile.VideoEncoderConfiguration.Encoding = VideoEncoding.MPEG4;
                        break;

                    case VideoFormat.H264:
                        mediaProfile.VideoEncoderConfiguration.Encoding = VideoEncoding.H264;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the quality (0-100).
        /// </summary>
        public float Quality
        {
            get
            {
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    return 0.0f;
                }

                // the quality attribute is not percent so we need convert it to percent
                if (options != null && options.QualityRange != null)
                {
                    IntRange range = options.QualityRange;

                    // Maps the device value onto 0 to 100. With a range of 1 to 10, a device
                    // quality of 5.5 reads as (5.5 - 1) / 9 * 100 = 50.
                    return (mediaProfile.VideoEncoderConfiguration.Quality - range.Min) / ((float)range.Max - range.Min) * 100.0f;
                }

                return mediaProfile.VideoEncoderConfiguration.Quality;
            }
            set
            {
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", "The quality must be from 0 to 100 inclusive.");
                }

                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    mediaProfile.VideoEncoderConfiguration = new VideoEncoderConfiguration();
                }

                // convert value sent by user to provider's range
                if (options != null && options.QualityRange != null)
                {
                    IntRange range = options.QualityRange;

                    // With a range of 1 to 10, 50 becomes 50 / 100 * 9 + 1 = 5.5. Without options,
                    // the value is stored unscaled.
                    value = value / 100.0f * ((float)range.Max - range.Min) + range.Min;
                }

                mediaProfile.VideoEncoderConfiguration.Quality = value;
            }
        }

        /// <summary>
        /// Gets or sets the video encoder frame rate.
        /// </summary>
        public int FrameRate
        {
            get
            {
                // Reads 0 when either the encoder or its rate control is absent.
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    return 0;
                }

                if (mediaProfile.VideoEncoderConfiguration.RateControl == null)
                {
                    return 0;
                }

                return mediaProfile.VideoEncoderConfiguration.RateControl.FrameRateLimit;
            }
            set
            {
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    mediaProfile.VideoEncoderConfiguration = new VideoEncoderConfiguration();
                }

                if (mediaProfile.VideoEncoderConfiguration.RateControl == null)
                {
                    // Creates the rate control so a frame rate can be stored; its other fields
                    // keep their defaults.
                    mediaProfile.VideoEncoderConfiguration.RateControl = new VideoRateControl();
                }

                mediaProfile.VideoEncoderConfiguration.RateControl.FrameRateLimit = value;
            }
        }

        /// <summary>
        /// Gets or sets the video resolution.
        /// </summary>
        public System.Drawing.Size Resolution
        {
            get
            {
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    return System.Drawing.Size.Empty;
                }

                // A configuration made by a setter has no resolution until one is set.
                VideoResolution resolution = mediaProfile.VideoEncoderConfiguration.Resolution;
                if (resolution == null)
                {
                    return System.Drawing.Size.Empty;
                }

                return new System.Drawing.Size(resolution.Width, resolution.Height);
            }
            set
            {
                if (mediaProfile.VideoEncoderConfiguration == null)
                {
                    mediaProfile.VideoEncoderConfiguration = new VideoEncoderConfiguration();
                }

                // A new VideoResolution is made instead of editing the old one, which may be an
                // entry of the options list placed there by SelectBestResolution.
                mediaProfile.VideoEncoderConfiguration.Resolution = new VideoResolution();
                mediaProfile.VideoEncoderConfiguration.Resolution.Width = value.Width;
                mediaProfile.VideoEncoderConfiguration.Resolution.Height = value.Height;
            }
        }


        /// <summary>
        /// The wrapped device profile; every property above reads or writes through it.
        /// </summary>
        public Profile mediaProfile { get; set; }


        public MediaProfileInfo(Profile mediaProfile_)
        {
            mediaProfile = mediaProfile_;
            loger = new Loging.Writer("OnvifMedia");
        }

        /// <summary>
        /// Among the resolutions allowed for the current encoding, picks the largest one no wider
        /// than width, preferring an exact aspect-ratio match, and stores it in the local encoder
        /// configuration. Needs both options and an encoder configuration to be present.
        /// </summary>
        public void SelectBestResolution(int width, int height)
        {
            double ratio = (double)width / height;
            // Rounding to five places makes the equality test below less sensitive to
            // floating-point error; 1920x1080 and 1280x720 both give 1.77778.
            ratio = Math.Round(ratio, 5);
            VideoResolution[] options = GetOptionFormatValue<VideoResolution[]>("ResolutionsAvailable");
            VideoResolution lowestRes = null;
            VideoResolution bestRes = null;
            double bestResRatio = 0;

            // A missing list is treated as empty, which leads to the exception below.
            foreach (VideoResolution Res in options ?? new VideoResolution[0])
            {
                double res_ratio = (double)Res.Width / (double)Res.Height;
                res_ratio = Math.Round(res_ratio, 5);
                // Keeps the smallest resolution by area as the fallback for when every width is larger
                // than the one asked for.
                if (lowestRes == null || Res.Width * Res.Height < lowestRes.Width * lowestRes.Height)
                {
                    lowestRes = Res;
                }
                // Only width is compared with the target; height is not checked.
                if (Res.Width <= width)
                {
                    if (bestRes == null)
                    {
                        bestRes = Res;
                        bestResRatio = res_ratio;
                    }
                    else
                    {
                        // When both candidates match the ratio, or neither does, the larger one by area
                        // wins. Otherwise only a matching candidate can take the place of a
                        // non-matching one. For a target of 1920x1080, 1280x720 beats 1280x1024.
                        if ((res_ratio == ratio) == (bestResRatio == ratio))
                        {
                            if (Res.Width * Res.Height > bestRes.Width * bestRes.Height)
                            {
                                bestRes = Res;
                                bestResRatio = res_ratio;
                            }
                        }
                        else if (res_ratio == ratio)
                        {
                            bestRes = Res;
                            bestResRatio = res_ratio;

                        }
                    }
                }
            }

            // When every option is wider than requested, as for a 320x240 target with only 640x480
            // and above, the smallest option by area is used.
            if (bestRes == null)
            {
                bestRes = lowestRes;
            }
            if (bestRes == null)
            {
                throw new Exception("Unable to find a suitable encoding resolution.");
            }

            // Stores the chosen entry of the options list itself in the local configuration;
            // UpdateVideoEncoder sends it.
            mediaProfile.VideoEncoderConfiguration.Resolution = bestRes;
        }

        /// <summary>
        /// Reads a property by name from the options block that matches the current encoding, so
        /// one call serves the JPEG, MPEG4 and H264 options. Returns the type's default when the
        /// encoding is none of these or its block is absent.
        /// </summary>
        private TReturn GetOptionFormatValue<TReturn>(string name)
        {
            object formatOptions;

            switch (mediaProfile.VideoEncoderConfiguration.Encoding)
            {
                case VideoEncoding.JPEG:
                    formatOptions = options.JPEG;
                    break;

                case VideoEncoding.MPEG4:
                    formatOptions = options.MPEG4;
                    break;

                case VideoEncoding.H264:
                    formatOptions = options.H264;
                    break;

                default:
                    return default(TReturn);
            }

            if (formatOptions == null)
            {
                return default(TReturn);
            }

            // Late-bound property read; a missing property name, or a value of another type,
            // throws.
            return (TReturn)formatOptions.GetType().InvokeMember(name, BindingFlags.GetProperty, null, formatOptions, null);
        }

        /// <summary>
        /// Lets COM callers pass width and height as ints; the value goes through the Resolution
        /// setter.
        /// </summary>
        void IMediaProfileInfo.SetResolution(int width, int height)
        {
            Resolution = new System.Drawing.Size(width, height);
        }
    }
}
