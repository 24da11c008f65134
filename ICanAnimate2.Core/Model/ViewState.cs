using System;
using System.Windows.Media;
using System.Linq;
using System.Reactive.Linq;
using System.Globalization;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.Model
{
	/// <summary>
	/// Holds editing state shared by views: onion skinning, chroma key, live transform, templates
	/// and the timeline selection.
	/// </summary>
	public class ViewState
	{
		public ViewState()
		{
			// Default onion skinning values
			OnionSkinLayers = new Value<int>(ApplicationDefaults.DefaultOnionSkinLayers);
			OnionSkinBalance = new Value<double>(ApplicationDefaults.DefaultOnionSkinBalance);
			OnionSkinOverride = new Value<bool>(false);

			CaptureChromaKeySettings = new Value<ChromaKeySettings>(ApplicationDefaults.DefaultChromaKeySettings);

			// Default template childState values
			TemplateObject = DrawingDefaults.DefaultTemplateObject;
			TemplateTextObject = DrawingDefaults.DefaultTemplateTextObject;
			LiveTransform = new Value<CaptureFeedTransform>(CaptureFeedTransform.None);
		}

		public readonly Value<CultureInfo> CurUILanguage = new Value<CultureInfo>(CultureInfo.CurrentUICulture);

		// The past and future extent of onion skinning in frames
		public Value<int> OnionSkinLayers { get; set; }
		// The relative opacity of past and future layers for onion skinning
		public Value<double> OnionSkinBalance { get; set; }
		// Onion skinning override for the current layer alone
		public Value<bool> OnionSkinOverride { get; set; }

		// Defines the parameters used for setting the chroma key on the captured image
		public Value<ChromaKeySettings> CaptureChromaKeySettings { get; set; }

		// Defines the used transformation of the live feed
		public Value<CaptureFeedTransform> LiveTransform { get; set; }

		// The currently applied tempalte for new shapes (rectangles, ellipses),
		// currently only the outline properties are used, but more properties may 
		// be added in the future.
		public PathObject TemplateObject { get; private set; }

		// The currently applied template for new text object.
		public TextObject TemplateTextObject { get; private set; }
		
		/// <summary>
		/// Applies a change in the selection.
		/// </summary>
		public void ApplySelectionChange(SetDelta delta, Track track)
		{
			// Perform the change in selected items, and clear items in
			// other tracks to maintain track-exclusive selection.
			var change = SetDelta.Union(delta, 
				new SetDelta(removed: from y in SelectedTimelineItems where y.Track != track select y));
			SelectedTimelineItems.ChangesIn.OnNext(change);
		}

		private ObservableSet<SelectedTimelineObject> selectedTimelineItems = new ObservableSet<SelectedTimelineObject>();
		public ObservableSet<SelectedTimelineObject> SelectedTimelineItems
		{
			get { return selectedTimelineItems; }
		}

		/// <summary>
		/// Each setter reads, edits and writes back the whole settings value, so observers of
		/// CaptureChromaKeySettings are notified for each single field change.
		/// </summary>
		public void SetChromaEnabled(bool isEnabled)
		{
			ChromaKeySettings settings = CaptureChromaKeySettings.Current;
			settings.Enabled = isEnabled;
			CaptureChromaKeySettings.Current = settings;
		}

		public void SetChromaTolerance(double tolerance)
		{
			ChromaKeySettings settings = CaptureChromaKeySettings.Current;
			settings.Tolerance = tolerance;
			CaptureChromaKeySettings.Current = settings;
		}

		public void SetChromaSmoothing(double smoothing)
		{
			ChromaKeySettings settings = CaptureChromaKeySettings.Current;
			settings.Smoothing = smoothing;
			CaptureChromaKeySettings.Current = settings;
		}

		public void SetChromaColor(Color color)
		{
			ChromaKeySettings settings = CaptureChromaKeySettings.Current;
			settings.Color = color;
			CaptureChromaKeySettings.Current = settings;
		}

		/// <summary>
		/// Gets the current track being edited. May be null if nothing is selected.
		/// </summary>
		public IObservable<Track> GetActiveTrack()
		{
			// Primed with null, so subscribers get "no active track" at once, before any selection
			// change arrives.
			return
				SelectedTimelineItems.ChangesOut
				.Select(delta => SelectedTimelineItems.Count == 0 ? null : SelectedTimelineItems.First().Track)
				// Prime with initial selection state
				.Prime(null);
		}
	}
}
