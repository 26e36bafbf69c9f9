// Stand-in for the ICIMAGESOURCELib COM type library (the console's image sources): declares
// only the interface members ImgSource calls. No image source is implemented here; ImgSource
// creates its source by ProgID, which Mono can't do.
namespace ICIMAGESOURCELib
{
    public interface IICImgSource2
    {
        void Initialise();

        string DiskStreamPath { get; set; }

        int PlaybackCaps { get; }

        int UUID { get; }

        void SendPlayCmd(int command, int value);

        object get_PlaybackData(int command);

        int PlaybackWnd { get; set; }

        int XRes { get; }

        int YRes { get; }

        void set_ParamValue(int parameter, object value);

        void UnregisterFeed();
    }

    public interface IICInPlaceZooming
    {
        void SetZoomArea(int left, int top, int width, int height);
    }
}
