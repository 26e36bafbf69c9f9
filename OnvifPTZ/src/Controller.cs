/*
 * Moves the camera for one profile and one PTZ configuration. The constructor reads the current
 * position once and loads the configuration's options, from which updateConfig derives pan, tilt
 * and zoom limits for callers. PanTiltZoom starts from a fresh status read, replaces the
 * coordinates, tags them with the matching coordinate space and sends an absolute or relative
 * move. logCurrentPosition reports the position cached at construction, which is never refreshed.
 */
using Loging;
using OnvifMedia.Media;
using OnvifPTZ.PTZ;
using System;
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    [ComVisible(true)]
    [Guid("957dddee-ab13-4c71-9151-403abe64a7e4")]
    [ProgId("OnvifPTZ.Controller")]
    [ComDefaultInterface(typeof(IController))]
    public class Controller : IController
    {
        private PTZClient client;
        private Profile profile;
        private PTZConfiguration config;
        private PTZConfigurationOptions options;
        private PTZVector currentPosition;

        public float maxZoom;
        public float minZoom;
        public float maxX;
        public float maxY;
        public float minY;
        public float minX;
        public Move move;

        public Writer loger { get; set; }
        public Controller()
        {
        }
        public Controller(PTZClient client_, Profile profile_, PTZConfiguration config_)
        {
            loger = new Writer("OnvifPTZ");
            client = client_;
            profile = profile_;
            config = config_;
            // Runs before updateConfig, so a failed status request stops construction before the
            // limits are set.
            currentPosition = getCurrentPosition();
            updateConfig();
        }

        /// <summary>
        /// Uses only the first space in each list and pulls both ends in by 0.05. For example, an
        /// XRange of -1..1 gives minX -0.95 and maxX 0.95, and a zoom range of 0..1 gives
        /// 0.05..0.95. An empty list makes the index throw out of this method.
        /// </summary>
        public void updateConfig()
        {
            options = client.GetConfigurationOptions(config.token);
            maxZoom = (options.Spaces.AbsoluteZoomPositionSpace[0].XRange.Max) - 0.05f;
            minZoom = (options.Spaces.AbsoluteZoomPositionSpace[0].XRange.Min) + 0.05f;
            maxX = (options.Spaces.AbsolutePanTiltPositionSpace[0].XRange.Max) - 0.05f;
            minX = (options.Spaces.AbsolutePanTiltPositionSpace[0].XRange.Min) + 0.05f;
            maxY = (options.Spaces.AbsolutePanTiltPositionSpace[0].YRange.Max) - 0.05f;
            minY = (options.Spaces.AbsolutePanTiltPositionSpace[0].YRange.Min) + 0.05f;
        }

        /// <summary>
        /// Each call is a separate GetStatus request to the camera.
        /// </summary>
        public PTZVector getCurrentPosition()
        {
            PTZStatus status = client.GetStatus(profile.token);
            PTZVector position = status.Position;
            return position;
        }

        public void PanTiltZoom(float x, float y, float zoom_, float speed_, Move type)
        {
            // Reuses the vectors from the camera's status, so other fields they carry stay as
            // returned. Pan/tilt and zoom come from two separate status requests.
            Vector2D panTilt = getCurrentPosition().PanTilt;
            panTilt.x = x;
            panTilt.y = y;

            Vector1D zoom = getCurrentPosition().Zoom;
            zoom.x = zoom_;

            PTZVector position = new PTZVector();
            position.PanTilt = panTilt;
            // Absolute moves are tagged with the absolute position spaces, other moves with the
            // relative translation spaces.
            bool absolute = type == Move.Absolute;
            position.PanTilt.space = absolute ? options.Spaces.AbsolutePanTiltPositionSpace[0].URI : options.Spaces.RelativePanTiltTranslationSpace[0].URI;

            PTZSpeed speed = new PTZSpeed();
            // A speed of 0 leaves the speed out, so the camera moves at its default speed.
            if (speed_ != 0)
            {
                // One value sets pan, tilt and zoom speed alike.
                speed.PanTilt = new Vector2D { x = speed_, y = speed_ };
                speed.Zoom = new Vector1D { x = speed_ };
            }

            // A zoom of 0 leaves Zoom out of the request. For example, a relative move with (0.1,
            // 0, 0) pans only and leaves zoom where it is.
            if (zoom_ != 0)
            {
                position.Zoom = zoom;
                position.Zoom.space = absolute ? options.Spaces.AbsoluteZoomPositionSpace[0].URI : options.Spaces.RelativeZoomTranslationSpace[0].URI;
            }
            // A type that matches neither case sends nothing. A failed move is logged and not
            // rethrown.
            switch (type)
            {
                case Move.Absolute:
                    try
                    {
                        client.AbsoluteMove(profile.token, position, speed);
                    }
                    catch (Exception ex)
                    {
                        loger.toFile("Exception absolute move: " + ex.Message, "104", "", 2);
                    }
                    break;
                case Move.Relative:
                    try
                    {
                        client.RelativeMove(profile.token, position, speed);
                    }
                    catch (Exception ex)
                    {
                        loger.toFile("Exception relative move: " + ex.Message, "104", "", 2);
                    }
                    break;
            }
        }

        public void logCurrentPosition()
        {
            // Uses the position read in the constructor, not a new status request.
            loger.toFile("Current Position: " + currentPosition.PanTilt.x + " - " + currentPosition.PanTilt.y + " - " + currentPosition.Zoom.x, "104", "", 3);
        }

    }
}
