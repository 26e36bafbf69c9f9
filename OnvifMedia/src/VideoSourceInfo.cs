/*
 * Holds the name, token, pixel size and frame rate of one video source or encoder resolution as a
 * COM-visible record. The constructor copies its five arguments into settable properties and gives
 * each instance its own Loging.Writer, so callers never have to assign loger themselves.
 */
using System.Runtime.InteropServices;

namespace OnvifMedia
{
    /// <summary>
    /// A video source, or one resolution a profile's encoder offers.
    /// </summary>
    [Guid("70496634-9d7d-4bc8-8b70-e69ac71fa01a")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class VideoSourceInfo
    {
        public string name { get; set; }
        public string token { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int frameRate { get; set; }

        public Loging.Writer loger { get; set; }

        public VideoSourceInfo(string name_, string token_, int width_, int height_, int frameRate_)
        {
            loger = new Loging.Writer("OnvifMedia");
            name = name_;
            token = token_;
            width = width_;
            height = height_;
            frameRate = frameRate_;
        }
    }
}
