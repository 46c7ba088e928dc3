using System;

namespace GooglePlayGames.BasicApi.Video
{
    /// <summary>
    /// Used to access the Android video client API
    /// </summary>
    public interface IVideoClient
    {
        /// <summary>
        /// Returns the capabilities of the device, to determine if it
        /// supports different capture modes, qualities levels, etc.
        /// Can be used to determine supported options before enabling
        /// the capture overlay. The status parameter passed to the callback
        /// is an enum that is superset of IProgressResult.ResponseStatus.
        /// </summary>
        void GetCaptureCapabilities(Action<ResponseStatus, VideoCapabilities> callback);

        /// <summary>
        /// Shows the capture overlay on the device, which allows the user to
        /// control capture state outside of the Unity app. Usually shown when
        /// capture is not expected to be already in progress, so the user can
        /// start it. Calls to controls the capture state, such as
        /// StartCapture, will cause the overlay to be hidden.
        /// </summary>
        void ShowCaptureOverlay();

        /// <summary>
        /// Gets the current state of video capture: paused, active, etc.
        /// Does not imply an active capture overlay. The status parameter
        /// passed to the callback is an enum that is superset of
        /// IProgressResult.ResponseStatus.
        /// </summary>
        void GetCaptureState(Action<ResponseStatus, VideoCaptureState> callback);

        /// <summary>
        /// Is the video capture of the specific type currently available?
        /// Used to check for hardware support, quality levels, etc...
        /// </summary>
        void IsCaptureAvailable(VideoCaptureMode captureMode, Action<ResponseStatus, bool> callback);

        /// <summary>
        /// Is video capture even supported/enabled on this hardware? Useful
        /// to quickly determine if it might be possible to show the overlay.
        /// </summary>
        bool IsCaptureSupported();

        /// <summary>
        /// Listener for when the overlay is begins or ends, allows the UI to
        /// determine the correct state of capture in the Unity app
        /// </summary>
        void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener);

        /// <summary>
        /// Unregisters the listener for receiving notifications when the
        /// overlay begins or ends.
        /// </summary>
        void UnregisterCaptureOverlayStateChangedListener();
    }
}
