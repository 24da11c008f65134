/*
 * Draws the latest live camera sample into a target bitmap along with the clip's stop-motion
 * frames and onion skin. The sample is used inside LiveFrameBuffer.WithLatest, which keeps its
 * usage count raised so the bitmap cannot be replaced during rendering.
 */
using ICanAnimate2.Rendering;
using System.Drawing;

namespace ICanAnimate2.CaptureNew {
  public static class LiveFrameRenderer {
    // Returns whether a frame was actually rendered or not.
    public static bool RenderLiveFrame(
        Bitmap target, Model.ApplicationModel appModel, Model.Project project,
        Model.Clip clip, Model.AppQueries queries, Model.ViewState viewState)
    {
      // Stays false when no sample has arrived yet.
      bool didRender = false;
      appModel.LiveFeedModel.LiveFrameBuffer.WithLatest(sample => {
        if (sample != null) {
          Render(target, sample, clip, project, appModel, queries, viewState);
          didRender = true;
        }
      });
      return didRender;
    }

    private static void Render(Bitmap target, Bitmap sample, Model.Clip clip, Model.Project project, Model.ApplicationModel appModel, Model.AppQueries queries, Model.ViewState viewState) {
      // Make sure this frame is in the right spot (have to look this up every time, in case it's changed through project settings)
      var firstStopMotionTrack = GetFirstStopMotionTrack(clip);
      // Passes one fewer than the first stop-motion track's frame count, so 10 frames gives 9.
      // With no such track it passes 0.
      int firstStopMotionFramesVisible = (firstStopMotionTrack != null) ? firstStopMotionTrack.Frames.Count - 1 : 0;

      // Live feed chroma key
      RenderChromaKeySettings liveFeedChromaKeySettings = null;
      var liveFeedStoredChromaKey = viewState.CaptureChromaKeySettings.Current;
      // The chroma key settings stay null when keying is disabled.
      if (liveFeedStoredChromaKey.Enabled) {
        liveFeedChromaKeySettings = new RenderChromaKeySettings(
          liveFeedStoredChromaKey.Tolerance,
          liveFeedStoredChromaKey.Smoothing,
          liveFeedStoredChromaKey.Color
        );
      }

      // The override forces a single onion layer and a balance of 0.0, and that balance becomes
      // the live feed's opacity.
      int onionSkinLayers = viewState.OnionSkinOverride.Current ? 1 : viewState.OnionSkinLayers.Current;
      double onionSkinBalance = viewState.OnionSkinOverride.Current ? 0.0 : viewState.OnionSkinBalance.Current;

      var liveFeedData = new LiveFeedData {
        Image = sample,
        Transform = viewState.LiveTransform.Current,
        Opacity = onionSkinBalance,
        ChromaKeySettings = liveFeedChromaKeySettings
      };

      appModel.MediaRendering.RenderController.RenderLiveFrame(
        target, project, clip, firstStopMotionFramesVisible, onionSkinLayers, liveFeedData
      );
    }

    /// <summary>
    /// Returns the first StopMotionTrack in track order, or null.
    /// </summary>
    private static Model.StopMotionTrack GetFirstStopMotionTrack(Model.Clip clip) {
      foreach (var track in clip.Tracks) {
        if (track is Model.StopMotionTrack) {
          return (Model.StopMotionTrack)track;
        }
      }
      return null;
    }
  }
}
