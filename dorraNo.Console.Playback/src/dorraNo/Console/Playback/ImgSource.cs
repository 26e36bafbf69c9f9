/*
 * Drives recorded-video playback through a COM image source and adapts it to the Playback base
 * class. The constructor creates the COM object from a ProgID, points it at the folder's Videos
 * subfolder and creates a hidden message window. Commands reach the source through SendCommand,
 * which calls SendPlayCmd, and queries go through GetData, which calls get_PlaybackData. Binary
 * replies are unpacked by pinning byte arrays and marshalling SYSTEMTIME structs out of them.
 * Asynchronous notifications come back as window messages and are turned into the base class On*
 * events. These notifications only flow after PreviewWindow has first been set. Video sequence
 * reads must be bracketed by StartVideoSequence and EndVideoSequence.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Drawing;
using ICIMAGESOURCELib;
using System.Drawing.Imaging;
using ICSyncPlaybackLib;

namespace dorraNo.Console.Playback
{
    public class ImgSource : Playback
    {
        /// <summary>
        /// These are the ProgIDs that the constructor's short names "sfs", "axis" and "rtsp" map
        /// to; GetPlaybackObject passes them directly.
        /// </summary>
        public const string ImgSourceProgIDSingleFileStorage = "ICSFS.ICDataStorage";
        public const string ImgSourceProgIDAxisMultistream = "ICImageSource_AxisMultiStream.ICImgSource_AxisMultiStream";
        public const string ImgSourceProgIDRTSP = "ICImgSource_RTSP.ICImageSource_RTSP";

        /// <summary>
        /// The handle of this hidden window is given to the source in SetupPlaying, and its events
        /// carry the source's stream-end, time and state notifications.
        /// </summary>
        private ImgSource.MessageWindow sourceMessages;
        /// <summary>
        /// Cache for Capabilities; the value 0 means it has not been computed yet.
        /// </summary>
        private PlaybackCapabilities capabilities;

        private IICImgSource2 source;
        /// <summary>
        /// Midnight of the last loaded day, or DateTime.MinValue until Load runs or a time
        /// notification fills it in; time notifications are offsets from this day.
        /// </summary>
        private DateTime loadedDate;

        /// <summary>
        /// Set once the message window is registered with the source, so the registration and the
        /// speed reset happen only on the first PreviewWindow assignment.
        /// </summary>
        private bool playingSetup;
        private bool motionOnly;
        /// <summary>
        /// These values are reported back by their properties from here, because the source is only
        /// sent them and never asked for them.
        /// </summary>
        private int speed;
        private int brightness;
        private uint loopCount;
        private bool audioEnabled;
        private bool videoSequencing;
        private float gamma = 1.0f;
        private Rectangle zoomRectangle;

        /// <summary>
        /// The three short aliases are matched case-insensitively, and any other string is used as
        /// a ProgID as given. GetTypeFromProgID is called with throwOnError, so an unregistered
        /// ProgID throws here rather than yielding null.
        /// </summary>
        public ImgSource(String progID, string folder)
        {
            switch (progID.ToLower())
            {
                case "sfs":
                    progID = ImgSourceProgIDSingleFileStorage;
                    break;

                case "axis":
                    progID = ImgSourceProgIDAxisMultistream;
                    break;

                case "rtsp":
                    progID = ImgSourceProgIDRTSP;
                    break;
            }

            Type progIDType = Type.GetTypeFromProgID(progID, true);
            source = (IICImgSource2)Activator.CreateInstance(progIDType);
            source.Initialise();

            // The window is created on the constructing thread, and Win32 delivers its messages to
            // that thread's message loop, so the events below fire there.
            sourceMessages = new MessageWindow();
            sourceMessages.StreamNotify += new MessageWindow.StreamNotifyDelegate(sourceMessages_StreamNotify);
            sourceMessages.TimeNotify += new MessageWindow.TimeNotifyDelegate(sourceMessages_TimeNotify);
            sourceMessages.State += new MessageWindow.StateDelegate(sourceMessages_State);

            // folder must be non-empty because this check reads its last character; "root" and
            // "root\" both end up as "root\Videos\".
            if (!folder.Substring(folder.Length - 1, 1).Equals(@"\"))
                folder += @"\";
            source.DiskStreamPath = folder + @"Videos\";
        }

        /// <summary>
        /// Registers the message window handle so the source posts notifications to it, then resets
        /// speed to 0 through the Speed setter, which sends PLAY_SETSPEED.
        /// </summary>
        private void SetupPlaying()
        {
            SendCommand(PlaybackCommand.PLAY_SETMSGWND, (int)sourceMessages.Handle);
            Speed = 0;
            playingSetup = true;
        }

        /// <summary>
        /// These identifiers are compared against source.UUID. Only RTSP and None affect behaviour
        /// here, and None also stands for a source whose UUID could not be read.
        /// </summary>
        enum ImgSourceUUID : int
        {
            None = 0,
            HTTP = 257,
            MJPG = 260,
            MxPEG = 266,
            iPEG = 267,
            Genie = 543,
            AxisMultiStream = 544,
            RTSP = 400,
            RTSPMultiStream = 401,
            EuresysU4 = 416
        }

        #region Playback Members

        public override PlaybackCapabilities Capabilities
        {
            get
            {
                // Computed once from the source's capability bits and then cached, so later
                // changes to source.PlaybackCaps are not reflected here;
                // HasCapability(PlaybackCaps) instead reads the bits on each call.
                if (capabilities == 0)
                {
                    int caps = source.PlaybackCaps;
                    ImgSourceUUID uuid = ImgSourceUUID.None;
                    // Reading UUID may throw; the exception is swallowed and uuid stays None,
                    // which still grants TimelineTripwireCrosses below.
                    try
                    {
                        uuid = (ImgSourceUUID)source.UUID;
                    }
                    catch { }

                    // Every source gets DirectRender and LimitedControls, and the rest are added
                    // one capability bit at a time.
                    PlaybackCapabilities playbackCaps = PlaybackCapabilities.DirectRender | PlaybackCapabilities.LimitedControls;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_ENHANCE))
                        playbackCaps |= PlaybackCapabilities.Enhancement;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_LOOP))
                        playbackCaps |= PlaybackCapabilities.Looping;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_AUDIO_AVAILABLE))
                        playbackCaps |= PlaybackCapabilities.Audio;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_INPLACE_ZOOMING))
                        playbackCaps |= PlaybackCapabilities.Zooming;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_MAKEAVI))
                        playbackCaps |= PlaybackCapabilities.VideoSequencing;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_DUMPAVI))
                        playbackCaps |= PlaybackCapabilities.VideoGeneration;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_HIGH_FRAMERATE))
                        playbackCaps |= PlaybackCapabilities.HighFrameRate;
                    // Synchronised depends on the COM object implementing ISyncPlaybackClient
                    // rather than on a capability bit, the same test RegisterSynchronised uses.
                    if (source is ISyncPlaybackClient)
                        playbackCaps |= PlaybackCapabilities.Synchronised;
                    if (HasCapability(caps, PlaybackCaps.PLAYBACK_GAP_SKIPPING))
                        playbackCaps |= PlaybackCapabilities.MotionOnly;
                    if (uuid == ImgSourceUUID.RTSP)
                        playbackCaps |= PlaybackCapabilities.RealTimeH264Stream;
                    if (uuid == ImgSourceUUID.RTSP || uuid == ImgSourceUUID.None)
                        playbackCaps |= PlaybackCapabilities.TimelineTripwireCrosses;

                    capabilities = playbackCaps;
                }

                return capabilities;
            }
        }

        public override PlaybackControls Controls
        {
            // Drops bit 0 and the bits above 7, then shifts right by one, so capability bit n
            // becomes control bit n-1; for example, caps 0x16 & 0xFE stays 0x16, which shifts to
            // 0x0B.
            get { return (PlaybackControls)((source.PlaybackCaps & 0xFE) >> 1); }
        }

        /// <summary>
        /// Stop runs first, so Stopped is raised before LoadingStarted; UpdateTimeline and
        /// LoadingFinished follow the load command in that order.
        /// </summary>
        public override void Load(DateTime date)
        {
            // Stop anything that might be playing
            Stop();
            OnLoadingStarted();

            // Load the specified date
            loadedDate = date.Date;
            // Sends whole days since the base date in the call, truncated toward zero; a date one
            // day after that base sends 1 whatever its time of day.
            SendCommand(PlaybackCommand.PLAY_LOADDATE, (int)date.Subtract(new DateTime(1969, 12, 31)).TotalDays);

            OnUpdateTimeline();
            OnLoadingFinished();
        }

        /// <summary>
        /// Re-sends the day last passed to Load; before any Load this is DateTime.MinValue, whose
        /// day count comes out negative.
        /// </summary>
        public override void Reload()
        {
            Load(loadedDate);
        }

        public override bool HasImages
        {
            get
            {
                // Any failure reading the image count, including a failed cast of the returned
                // object, is reported as no images.
                try
                {
                    return (int)GetData(PlaybackCommand.PLAY_GETIMAGECOUNT) != 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Turns the source's millisecond offset into a full timestamp on the loaded day, so
        /// 3,600,000 ms gives 01:00 on that day. If nothing has been loaded, the day of the current
        /// frame time is adopted and kept.
        /// </summary>
        private void sourceMessages_TimeNotify(int milliseconds)
        {
            if (loadedDate == DateTime.MinValue)
                loadedDate = FullTime.Date;
            DateTime time = loadedDate.AddMilliseconds(milliseconds);
            OnNewTime(time);
        }

        public override TimeSpan Time
        {
            get
            {
                return FullTime.TimeOfDay;
            }

            // The value is sent as whole milliseconds, so 1.5 s sends 1500. The clock is then
            // updated from the frame time the source reports after the seek, not from value.
            set
            {
                // Seek to the new time
                SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)value.TotalMilliseconds);

                // Update the clock
                OnNewTime(FullTime);
            }
        }

        public override DateTime FullTime
        {
            // PLAY_FRAMETIME returns a byte array laid out as a Win32 SYSTEMTIME, which is pinned
            // only long enough to marshal the struct out. An ArgumentException falls back to
            // midnight today, and other exceptions propagate.
            get
            {
                try
                {
                    byte[] buffer = (byte[])GetData(PlaybackCommand.PLAY_FRAMETIME);
                    GCHandle bufferPinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    SYSTEMTIME systime = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0), typeof(SYSTEMTIME));
                    bufferPinned.Free();
                    return systime.ToDateTime();
                }
                catch (ArgumentException)
                {
                    return DateTime.Today;
                }
            }
        }

        public override IntPtr PreviewWindow
        {
            get
            {
                return (IntPtr)source.PlaybackWnd;
            }

            // The first assignment also registers the message window, so no time, state or
            // end-of-stream events arrive until a preview window has been set.
            set
            {
                source.PlaybackWnd = (int)value;
                if (!playingSetup)
                {
                    SetupPlaying();
                    playingSetup = true;
                }
            }
        }

        public override void UpdatePreviewWindow()
        {
            // Writing the current handle back runs the source's property setter again with the
            // same window.
            source.PlaybackWnd = source.PlaybackWnd;
        }

        public override Size Size
        {
            get { return new Size(source.XRes, source.YRes); }
        }

        /// <summary>
        /// Each direction is sent only when the source has the matching capability bit, and
        /// otherwise the call does nothing. The Playing event comes later from the state
        /// notification, not from here.
        /// </summary>
        public override void Play(PlaybackDirection direction)
        {
            switch (direction)
            {
                case PlaybackDirection.Forward:
                    SendCommand(PlaybackCaps.PLAYBACK_PLAYFWD, PlaybackCommand.PLAY_PLAY);
                    break;
                case PlaybackDirection.Backward:
                    SendCommand(PlaybackCaps.PLAYBACK_PLAYBACK, PlaybackCommand.PLAY_BPLAY);
                    break;
            }
        }

        /// <summary>
        /// Raises Stopped at once instead of waiting for the source; if the source also posts a
        /// PLAY_STOP state, Stopped is raised a second time.
        /// </summary>
        public override void Stop()
        {
            SendCommand(PlaybackCommand.PLAY_STOP);
            OnStopped(false);
        }

        /// <summary>
        /// Key-frame stepping is used only when asked for and the source has the high frame rate
        /// bit; otherwise single frames are stepped. The command is sent count times, so count 0
        /// sends nothing, and the first failure silently ends the loop, so fewer than count steps
        /// may happen.
        /// </summary>
        public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
        {
            PlaybackCommand command;
            if (keyFrame && HasCapability(PlaybackCaps.PLAYBACK_HIGH_FRAMERATE))
            {
                command = direction == PlaybackDirection.Forward ? PlaybackCommand.PLAY_NEXTIFRAME
                                                                 : PlaybackCommand.PLAY_PREVIFRAME;
            }
            else
            {
                command = direction == PlaybackDirection.Forward ? PlaybackCommand.PLAY_NEXTFRAME
                                                                 : PlaybackCommand.PLAY_PREVFRAME;
            }

            try
            {
                for (uint i = 0; i < count; i++)
                    SendCommand(command);
            }
            catch { }
        }

        /// <summary>
        /// Jumps straight to the frame; if the source rejects the command, the base class
        /// implementation is used instead.
        /// </summary>
        public override void Seek(int frameIndex)
        {
            try
            {
                SendCommand(PlaybackCommand.PLAY_GOTOFRAME, frameIndex);
            }
            catch
            {
                base.Seek(frameIndex);
            }
        }

        /// <summary>
        /// Forward goes to the last frame and Backward to the first, each only when the matching
        /// capability bit is set.
        /// </summary>
        public override void SeekEnd(PlaybackDirection direction)
        {
            switch (direction)
            {
                case PlaybackDirection.Forward:
                    SendCommand(PlaybackCaps.PLAYBACK_END, PlaybackCommand.PLAY_LAST);
                    break;
                case PlaybackDirection.Backward:
                    SendCommand(PlaybackCaps.PLAYBACK_START, PlaybackCommand.PLAY_FIRST);
                    break;
            }
        }

        /// <summary>
        /// Handles the end-of-stream message; the true argument sets it apart from the
        /// OnStopped(false) calls made by Stop and by the state handler.
        /// </summary>
        private void sourceMessages_StreamNotify()
        {
            // Playback has finished
            OnStopped(true);
        }

        /// <summary>
        /// A nonzero end state means either end; the overload below tells them apart, with 1 for
        /// the forward end and -1 for the backward end.
        /// </summary>
        public override bool IsAtEnd()
        {
            int result = (int)GetData(PlaybackCommand.PLAY_GETENDSTATE);
            return result != 0;
        }

        public override bool IsAtEnd(PlaybackDirection direction)
        {
            int result = (int)GetData(PlaybackCommand.PLAY_GETENDSTATE);
            return (direction == PlaybackDirection.Forward && result == 1)
                || (direction == PlaybackDirection.Backward && result == -1);
        }

        /// <summary>
        /// With gap skipping, the flag is tracked here and PLAY_SETSKIPGAPS is sent only when the
        /// value changes; without it, both get and set defer to the base class.
        /// </summary>
        public override bool MotionOnly
        {
            get
            {
                return HasCapability(PlaybackCaps.PLAYBACK_GAP_SKIPPING)
                       ? motionOnly : base.MotionOnly;
            }

            set
            {
                if (HasCapability(PlaybackCaps.PLAYBACK_GAP_SKIPPING))
                {
                    if (value != motionOnly)
                    {
                        motionOnly = value;
                        SendCommand(PlaybackCommand.PLAY_SETSKIPGAPS, value ? 1 : 0);
                    }
                }
                else
                    base.MotionOnly = value;
            }
        }

        public override int MaxSpeed
        {
            get { return 8; }
        }

        public override int MinSpeed
        {
            get { return -4; }
        }

        public override int Speed
        {
            get
            {
                return speed;
            }

            // The stored value is returned as set, but the source receives its negation, so speed
            // 2 is sent as -2 and -4 as 4.
            set
            {
                speed = value;
                SendCommand(PlaybackCommand.PLAY_SETSPEED, -value);
            }
        }

        public override float RealTimeFrameRate
        {
            // Convert.ToSingle accepts any numeric type the source returns for the frame rate.
            get { return Convert.ToSingle(GetData(PlaybackCommand.PLAY_GETFRAMERATE)); }
        }

        public override float Enhancement
        {
            get
            {
                return gamma;
            }

            // Gamma and brightness are both stored even without enhancement support;
            // UpdateEnhancement only pushes them when PLAYBACK_ENHANCE is set.
            set
            {
                gamma = value;
                UpdateEnhancement();
            }
        }

        public override int Brightness
        {
            get
            {
                return brightness;
            }

            set
            {
                brightness = value;
                UpdateEnhancement();
            }
        }

        /// <summary>
        /// The neutral setting is brightness 0 with gamma 1.0, and in that case enhancement is
        /// switched off before the values are sent. Otherwise the values are sent first and
        /// enhancement is switched on after, so it is only enabled once the new values are in
        /// place.
        /// </summary>
        private void UpdateEnhancement()
        {
            if (HasCapability(PlaybackCaps.PLAYBACK_ENHANCE))
            {
                if (brightness == 0 && gamma == 1.0f)
                    // Disable image enhancement
                    SendCommand(PlaybackCommand.PLAY_SETENHANCE, 0);

                // Change the contrast and brightness
                SendCommand(PlaybackCommand.PLAY_SETEADJUST, brightness);
                // Gamma is sent as a whole percentage, truncated, so 1.5 sends 150 and 0.999 sends
                // 99.
                SendCommand(PlaybackCommand.PLAY_SETEGAMMA, (int)(gamma * 100.0f));

                if (brightness != 0 || gamma != 1.0f)
                    // (Re)Enable image enhancement
                    SendCommand(PlaybackCommand.PLAY_SETENHANCE, 1);
            }
        }

        public override uint LoopCount
        {
            get
            {
                return loopCount;
            }

            // The count is stored even when looping is unsupported. Looping is switched on when
            // the count goes from 0 to nonzero and off when it returns to 0, raising Stopped on
            // either change. Each nonzero set also sends the count, so setting 3 and then 5 sends
            // only PLAY_SETLOOPSTILLS 5 the second time.
            set
            {
                bool wasLooping = loopCount != 0;
                loopCount = value;

                if (!HasCapability(PlaybackCaps.PLAYBACK_LOOP))
                    // Don't try to loop
                    return;

                if (value == 0)
                {
                    if (wasLooping)
                    {
                        // We were looping and now we have stopped
                        OnStopped(false);
                        SendCommand(PlaybackCommand.PLAY_SETLOOPING, 0);
                    }
                }
                else
                {
                    if (!wasLooping)
                    {
                        // We weren't looping and now we are
                        OnStopped(false);
                        SendCommand(PlaybackCommand.PLAY_SETLOOPING, 1);
                    }

                    // Sets the number of times the ICX***Source playback module should
                    // loop after the end of a stream is reached
                    SendCommand(PlaybackCommand.PLAY_SETLOOPSTILLS, (int)loopCount);
                }
            }
        }

        public override int[] TimelineData
        {
            get
            {
                // Holds one counter per minute of the day, 1440 in all. The buffer is a 32-bit
                // count followed by that many 16-byte SYSTEMTIME records, each added to the bucket
                // for its hour and minute, so 13:05 lands in bucket 785. If the data can't be read
                // or isn't a byte array, every counter stays zero.
                int[] result = new int[60 * 24];
                object data;
                try
                {
                    data = GetData(PlaybackCommand.PLAY_GETTIMELINE);
                }
                catch (Exception)
                {
                    data = null;
                }
                if (data is Byte[])
                {
                    byte[] buffer = (Byte[])data;
                    GCHandle bufferPinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    int size = Marshal.ReadInt32(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0));
                    for (int i = 0; i < size; i++)
                    {
                        int offset = 4 + i * 16;
                        SYSTEMTIME time = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), typeof(SYSTEMTIME));
                        int n = time.wHour * 60 + time.wMinute;
                        // Records whose hour and minute fall outside one day are dropped rather
                        // than indexing past the array.
                        if (n >= 0 && n < 60 * 24)
                            result[n]++;
                    }
                    bufferPinned.Free();
                }
                return result;
            }
        }

        public override DateTime[] TimelineTripwireData
        {
            get
            {
                // Records vary in size: a 16-byte SYSTEMTIME, a 32-bit tripwire count, then 8
                // bytes per tripwire, which are skipped. A record with 3 tripwires moves offset on
                // by 16 + 4 + 24 = 44 bytes. Only the timestamps are returned, in buffer order,
                // and an unreadable buffer gives an empty array.
                List<DateTime> times = new List<DateTime>();
                object data;
                try
                {
                    data = GetData(PlaybackCommand.PLAY_GETTRIPMARKS);
                }
                catch (Exception)
                {
                    data = null;
                }
                if (data is Byte[])
                {
                    byte[] buffer = (Byte[])data;
                    int offset = 0;
                    GCHandle bufferPinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    var numTripwireCrosses = Marshal.ReadInt32(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset));
                    offset += 4;
                    times.Capacity = numTripwireCrosses;
                    for (int i = 0; i < numTripwireCrosses ; i++)
                    {
                        SYSTEMTIME time = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset), typeof(SYSTEMTIME));
                        offset += 16;
                        int numTripwires = Marshal.ReadInt32(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset));
                        offset += 4 + (numTripwires << 3);
                        times.Add(time.ToDateTime());
                    }
                    bufferPinned.Free();
                }
                return times.ToArray();
            }
        }

        public override int FrameIndex
        {
            get
            {
                // Any failure reading the index from the source falls back to the base class
                // value.
                try
                {
                    return (int)GetData(PlaybackCommand.PLAY_GETFRAMEINDEX);
                }
                catch
                {
                    return base.FrameIndex;
                }
            }
        }

        public override Image GetImage()
        {
            // JPEG is tried first, and any failure there, including a missing or undecodable JPEG,
            // falls back to the uncompressed frame.
            try
            {
                byte[] jpegData = GetImageData(ImageFormat.JPEG);
                MemoryStream jpegStream = new MemoryStream(jpegData);
                return new Bitmap(jpegStream);
            }
            catch
            {
                // The fallback reads width and height after the first 32-bit field and takes
                // pixels from byte 40, the end of a BITMAPINFOHEADER. It assumes 32 bits per
                // pixel, so a width of 640 gives a stride of 2560 bytes.
                byte[] data = GetImageData(ImageFormat.PackedDIB);
                GCHandle dataPinned = GCHandle.Alloc(data, GCHandleType.Pinned);

                BitmapData bitmapData = new BitmapData();
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
                {
                    reader.ReadInt32();
                    bitmapData.Width = reader.ReadInt32();
                    bitmapData.Height = reader.ReadInt32();
                    bitmapData.PixelFormat = PixelFormat.Format32bppRgb;
                    bitmapData.Stride = bitmapData.Width * 4;
                    bitmapData.Scan0 = Marshal.UnsafeAddrOfPinnedArrayElement(data, 40);
                }

                // The bitmap refers to the pinned array rather than copying it, so the flip and the
                // copy that is returned are made while the array is still pinned.
                Bitmap image = new Bitmap(bitmapData.Width, bitmapData.Height, bitmapData.Stride, bitmapData.PixelFormat, bitmapData.Scan0);
                // Rotate180FlipX amounts to a vertical flip, which turns the bottom-up row order
                // of a DIB into the top-down order this Bitmap was built with.
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                Bitmap copy = new Bitmap(image);
                image.Dispose();

                dataPinned.Free();
                return copy;
            }
        }

        public override byte[] GetImageData(ImageFormat format)
        {
            // PackedDIB and Raw share PLAY_GETFRAME, and any other format throws.
            switch (format)
            {
                case ImageFormat.H264:
                    return (byte[])GetData(PlaybackCommand.PLAY_GETH264FRAME);
                case ImageFormat.JPEG:
                    return (byte[])GetData(PlaybackCommand.PLAY_GETJPEGFRAME);
                case ImageFormat.PackedDIB:
                case ImageFormat.Raw:
                    return (byte[])GetData(PlaybackCommand.PLAY_GETFRAME);
                default:
                    throw new Exception("The " + format + " image format is not supported.");
            }
        }

        public override bool Audio
        {
            get
            {
                return audioEnabled;
            }

            // The flag is kept even without audio support. When supported, it is passed to the
            // source as a parameter value rather than through SendPlayCmd.
            set
            {
                audioEnabled = value;
                if (HasCapability(PlaybackCaps.PLAYBACK_AUDIO_AVAILABLE))
                    source.set_ParamValue((int)PlaybackCommand.PLAY_CLIENT_AUDIO_STATE, audioEnabled);
            }
        }

        /// <summary>
        /// Runs when the source can make AVIs or is an RTSP source; otherwise the base class
        /// handles it. The start and finish marks are placed by seeking to each time in turn, which
        /// leaves the playback position at end. The return value is whatever PLAY_GETAVICOUNT
        /// reports. videoSequencing is set only on this path, so the frame methods below throw
        /// after a start handled by the base class.
        /// </summary>
        public override int StartVideoSequence(TimeSpan start, TimeSpan end)
        {
            if (HasCapability(PlaybackCaps.PLAYBACK_MAKEAVI) ||
                source.UUID == ((int)ImgSourceUUID.RTSP))
            {
                SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)start.TotalMilliseconds);
                SendCommand(PlaybackCommand.PLAY_SETSMARK, 1);
                SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)end.TotalMilliseconds);
                SendCommand(PlaybackCommand.PLAY_SETFMARK, 1);
                SendCommand(PlaybackCommand.PLAY_STARTAVISESSION);
                videoSequencing = true;

                return (int)GetData(PlaybackCommand.PLAY_GETAVICOUNT);
            }
            else
            {
                return base.StartVideoSequence(start, end);
            }
        }
        
        /// <summary>
        /// Decodes the current session frame as JPEG; GetVideoData below returns the same bytes
        /// undecoded.
        /// </summary>
        public override Bitmap GetVideoFrame()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            // Get the frame from the ImgSourcePlayback object
            byte[] jpegData = (byte[])GetData(PlaybackCommand.PLAY_GETJPEGAVIFRAME);
            Bitmap image = new Bitmap(new MemoryStream(jpegData));
            return image;
        }

        public override byte[] GetVideoData()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            // Get the frame from the ImgSourcePlayback object
            byte[] jpegData = (byte[])GetData(PlaybackCommand.PLAY_GETJPEGAVIFRAME);
            return jpegData;
        }

        public override DateTime GetVideoTime()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            // Gives the time of the current session frame, read as a SYSTEMTIME from the start of
            // the returned buffer.
            byte[] buffer = (byte[])GetData(PlaybackCommand.PLAY_GETAVITIME);
            GCHandle bufferPinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            SYSTEMTIME systime = (SYSTEMTIME)Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0), typeof(SYSTEMTIME));
            bufferPinned.Free();
            return systime.ToDateTime();
        }

        public override bool NextVideoFrame()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            // A COMException from advancing is taken as the end of the sequence and returns false;
            // other exceptions propagate.
            try
            {
                SendCommand(PlaybackCommand.PLAY_NEXTAVIFRAME);
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        public override void EndVideoSequence()
        {
            if (!videoSequencing)
                throw new Exception("Video sequencing has not been started.");

            // Closes the session and clears the flag, so a new StartVideoSequence is needed before
            // frames can be read again.
            SendCommand(PlaybackCommand.PLAY_CLOSEAVISESSION);
            videoSequencing = false;
        }

        /// <summary>
        /// With AVI dumping supported, this sets the marks and size limit, starts the dump and then
        /// blocks while polling for progress. Otherwise the base overload without a size limit is
        /// used, and sizeLimit is ignored.
        /// </summary>
        public override void CreateVideo(TimeSpan start, TimeSpan end, string filename, int sizeLimit, ProgressCallback progressCallback)
        {
            if (HasCapability(PlaybackCaps.PLAYBACK_DUMPAVI))
            {
                SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)start.TotalMilliseconds);
                SendCommand(PlaybackCommand.PLAY_SETSMARK, 1);
                SendCommand(PlaybackCommand.PLAY_SETMILLISECS, (int)end.TotalMilliseconds);
                SendCommand(PlaybackCommand.PLAY_SETFMARK, 1);
                SendCommand(PlaybackCommand.PLAY_SETAVIDUMPLIMIT, sizeLimit);

                // The filename is handed over as a BSTR pointer and freed as soon as the command
                // returns, so the source has it only for the length of that call.
                IntPtr str = Marshal.StringToBSTR(filename);
                SendCommand(PlaybackCommand.PLAY_DUMPAVI, (int)str);
                Marshal.FreeBSTR(str);

                AviDumpResult result = AviDumpResult.Successful;

                bool cancelRequested = false;
                // Polls every 250 ms: a positive state counts as progress and is passed to the
                // callback, while zero or a negative value ends the loop. A callback returning
                // true sends PLAY_CANCELAVI after the sleep, and polling goes on until the source
                // reports a final state.
                while (true)
                {
                    result = (AviDumpResult)GetData(PlaybackCommand.PLAY_AVIDUMPSTATE);
                    if (result <= 0)
                        break;

                    if (progressCallback != null)
                        cancelRequested = progressCallback((int)result, "");

                    Thread.Sleep(250);
                    if (cancelRequested)
                        SendCommand(PlaybackCommand.PLAY_CANCELAVI);
                }

                // Failed and Truncated throw, while other negative states and zero return
                // normally. The truncation info buffer holds the last frame's SYSTEMTIME at byte 0
                // and the size reached as a 64-bit value at byte 16.
                if (result < 0)
                {
                    if (result == AviDumpResult.Failed)
                        throw new VideoGenerationException("Error dumping AVI.");

                    if (result == AviDumpResult.Truncated)
                    {
                        byte[] buffer = (byte[])GetData(PlaybackCommand.PLAY_GETAVIDUMPLIMITINFO);
                        SYSTEMTIME lastFrameTime = SYSTEMTIME.FromBuffer(buffer, 0);
                        long sizeLimitReached = BitConverter.ToInt64(buffer, 16);
                        throw new VideoSizeLimitReachedException(sizeLimit, sizeLimitReached, lastFrameTime.ToDateTime().TimeOfDay);
                    }
                }
            }
            else
            {
                // Capability not available, so fallback to the default implementation
                CreateVideo(start, end, filename, progressCallback);
            }
        }

        #endregion

        #region Properties

        public override IEnumerable<DateTime> AvailableDates
        {
            get
            {
                // Walks back one month at a time from the current month, asking the source for its
                // active days. The current month always counts as having dates, so the previous
                // month is always checked too. The walk stops after the first earlier month with
                // no active day, and the list is sorted because it is collected newest month
                // first.
                List<DateTime> dates = new List<DateTime>();
                DateTime date = DateTime.Now;
                date = new DateTime(date.Year, date.Month, 1);
                bool initialMonth = true;
                bool anyInMonth;
                do
                {
                    anyInMonth = false;
                    if (initialMonth)
                    {
                        anyInMonth = true;
                        initialMonth = false;
                    }
                    // The month is sent as the year times 100 plus the month, so the month fills
                    // the last two digits.
                    SendCommand(PlaybackCommand.PLAY_ACTIVEMONTH, date.Year * 100 + date.Month);
                    object data;
                    try
                    {
                        data = GetData(PlaybackCommand.PLAY_ACTIVEDAYS);
                    }
                    catch (Exception)
                    {
                        data = null;
                    }
                    if (data is Byte[])
                    {
                        byte[] buffer = (Byte[])data;
                        GCHandle bufferPinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        // Entry i sits at byte offset 4*i, for i from 1 to 32, and flags day i of
                        // the month; a nonzero entry at i = 5 adds the fifth. The first four bytes
                        // are not read. Entries past the month's length become days of the
                        // following month through AddDays.
                        for (int i = 1; i <= 32; i++)
                        {
                            int offset = i * 4;
                            int n = Marshal.ReadInt32(Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset));
                            if (n != 0)
                            {
                                dates.Add(date.AddDays(i - 1));
                                anyInMonth = true;
                            }
                        }
                        bufferPinned.Free();
                    }
                    date = date.AddMonths(-1);
                } while (anyInMonth);
                dates.Sort();
                return dates;
            }
        }

        public override Rectangle Zoom
        {
            get
            {
                return zoomRectangle;
            }
            set
            {
                // The rectangle is stored before the call. If the source doesn't implement
                // IICInPlaceZooming, the cast throws InvalidCastException.
                zoomRectangle = value;
                ((IICInPlaceZooming)source).SetZoomArea(value.Left, value.Top, value.Width, value.Height);
            }
        }
        #endregion

        public override void RegisterSynchronised(Synchronised syncPlayback, bool master)
        {
            // Sources implementing ISyncPlaybackClient are tied directly to the shared tracker as
            // master or slave; others use the base class.
            if (!(source is ISyncPlaybackClient))
            {
                base.RegisterSynchronised(syncPlayback, master);
            }
            else
            {
                if (master)
                {
                    ((ISyncPlaybackClient)source).SetSyncMaster(syncPlayback.Tracker);
                }
                else
                {
                    ((ISyncPlaybackClient)source).SetSyncSlave(syncPlayback.Tracker);
                }
            }
        }

        #region Don't touch...

        bool HasCapability(PlaybackCaps capability)
        {
            // Reads the source's capability bits again on every call.
            return HasCapability(source.PlaybackCaps, capability);
        }

        bool HasCapability(int capabilities, PlaybackCaps capability)
        {
            return (capabilities & (int)capability) != 0;
        }

        /// <summary>
        /// This and the next overload send nothing when the capability bit is missing, so callers
        /// get no error for unsupported actions.
        /// </summary>
        void SendCommand(PlaybackCaps capabilities, PlaybackCommand command)
        {
            if (HasCapability(capabilities))
                SendCommand(command, 0);
        }

        void SendCommand(PlaybackCaps capabilities, PlaybackCommand command, int value)
        {
            if (HasCapability(capabilities))
                SendCommand(command, value);
        }

        void SendCommand(PlaybackCommand command)
        {
            SendCommand(command, 0);
        }

        /// <summary>
        /// Every command goes through here and every query through GetData; the value is 0 when a
        /// command takes no argument.
        /// </summary>
        void SendCommand(PlaybackCommand command, int value)
        {
            source.SendPlayCmd((int)command, value);
        }

        private object GetData(PlaybackCommand command)
        {
            object ret = source.get_PlaybackData((int)command);
            return ret;
        }

        /// <summary>
        /// Maps state messages onto base class events; the sync messages and any command not listed
        /// are ignored.
        /// </summary>
        void sourceMessages_State(PlaybackCommand command, int value)
        {
            switch (command)
            {
                case PlaybackCommand.PLAY_PLAY:
                    // Playing
                    OnPlaying(PlaybackDirection.Forward);
                    break;

                case PlaybackCommand.PLAY_STOP:
                    // Stopped
                    OnStopped(false);
                    break;

                case PlaybackCommand.PLAY_BPLAY:
                    // Playing backwards
                    OnPlaying(PlaybackDirection.Backward);
                    break;

                case PlaybackCommand.PLAY_GETTIMELINE:
                    // Data about the currently selected day is availabe
                    OnUpdateTimeline();
                    break;

                case PlaybackCommand.PLAY_SYNCDATE:
                case PlaybackCommand.PLAY_SYNCSPEED:
                case PlaybackCommand.PLAY_SYNCCAPS:
                    // Ignore, we should be keeping an eye on this though
                    break;
            }
        }

        /// <summary>
        /// The null checks make repeated calls harmless, and the finalizer below also calls this.
        /// </summary>
        public override void Dispose()
        {
            if (source != null)
            {
                source.UnregisterFeed();
                source = null;
            }
            if (sourceMessages != null)
            {
                sourceMessages.Dispose();
                sourceMessages = null;
            }
        }

        ~ImgSource()
        {
            Dispose();
        }
        #endregion

        /// <summary>
        /// A message-only window, with parent HWND_MESSAGE (-3), that is never shown. It turns the
        /// source's private messages, numbered from WM_APP, into events and passes any other
        /// message to the default handling.
        /// </summary>
        class MessageWindow : NativeWindow, IDisposable
        {
            const int WM_APP = 0x8000;
            const int IM_STREAM_NOTIFY = WM_APP + 0x69;
            const int IM_TIME_NOTIFY = WM_APP + 0x6A;
            const int IM_APP_STATE = WM_APP + 0x6B;

            public event StreamNotifyDelegate StreamNotify;
            public event TimeNotifyDelegate TimeNotify;
            public event StateDelegate State;

            private static IntPtr HWND_MESSAGE = new IntPtr(-3);

            public MessageWindow()
            {
                CreateParams cp = new CreateParams();
                cp.Caption = "Image source playback message window";
                cp.Parent = HWND_MESSAGE;
                CreateHandle(cp);
            }

            protected override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    case IM_STREAM_NOTIFY:
                        if (StreamNotify != null)
                            StreamNotify();
                        break;

                    case IM_TIME_NOTIFY:
                        // TimeNotify takes milliseconds from lParam, while State takes the command
                        // from wParam and its value from lParam.
                        if (TimeNotify != null)
                            TimeNotify((int)m.LParam);
                        break;

                    case IM_APP_STATE:
                        if (State != null)
                            State((PlaybackCommand)(int)m.WParam, (int)m.LParam);
                        break;

                    default:
                        base.WndProc(ref m);
                        break;
                }

            }

            public void Dispose()
            {
                DestroyHandle();
            }

            public delegate void StreamNotifyDelegate();
            public delegate void TimeNotifyDelegate(int milliseconds);
            public delegate void StateDelegate(PlaybackCommand command, int value);
        }

        /// <summary>
        /// Picks the source type from the first file in the Videos subfolder whose name ends with a
        /// known suffix, in the order Directory.GetFiles returns them, and returns null if none
        /// matches. A missing Videos folder makes GetFiles throw.
        /// </summary>
        public static ImgSource GetPlaybackObject(string folder)
        {
            if (!folder.EndsWith("\\"))
                folder += "\\";

            ImgSource source = null;
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Videos")))
            {
                if (file.EndsWith(".generic.sfs"))
                {
                    source = new ImgSource(ImgSourceProgIDSingleFileStorage, folder);
                    break;
                }
                else if (file.EndsWith(".generic.h264"))
                {
                    source = new ImgSource(ImgSourceProgIDRTSP, folder);
                    break;
                }
                else if (file.EndsWith(".axis.h264"))
                {
                    source = new ImgSource(ImgSourceProgIDAxisMultistream, folder);
                    break;
                }
            }

            return source;
        }
    }
}
