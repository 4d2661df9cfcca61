// Stand-in for Android.Widget.ProgressBar, SeekBar and RatingBar of Mono.Android: progress values, with the user's seek and rating as calls.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class ProgressBar : View
	{
		int max = 100;
		int progress;

		public ProgressBar (Context context) : base (context) { }

		public int Max {
			get { return max; }
			set {
				max = value < 0 ? 0 : value;
				if (progress > max)
					SetProgressInternal (max, false);
			}
		}

		/// <summary>Kept within 0..Max; a change set by code reaches a SeekBar's listener with fromUser false.</summary>
		public int Progress {
			get { return progress; }
			set { SetProgressInternal (value, false); }
		}

		internal bool SetProgressInternal (int value, bool fromUser)
		{
			if (value < 0) value = 0;
			if (value > max) value = max;
			if (value == progress)
				return false;
			progress = value;
			OnProgressChanged (fromUser);
			return true;
		}

		internal virtual void OnProgressChanged (bool fromUser) { }
	}

	public class SeekBar : ProgressBar
	{
		IOnSeekBarChangeListener listener;

		public SeekBar (Context context) : base (context) { }

		public void SetOnSeekBarChangeListener (IOnSeekBarChangeListener l)
		{
			listener = l;
		}

		internal override void OnProgressChanged (bool fromUser)
		{
			listener?.OnProgressChanged (this, Progress, fromUser);
		}

		/// <summary>
		/// The user drags the thumb to a value: the listener hears the touch start, the change
		/// (fromUser true) and the touch end, in that order, as on the device.
		/// </summary>
		public void SetProgressFromUser (int progress)
		{
			listener?.OnStartTrackingTouch (this);
			SetProgressInternal (progress, true);
			listener?.OnStopTrackingTouch (this);
		}

		public interface IOnSeekBarChangeListener
		{
			void OnProgressChanged (SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch (SeekBar seekBar);
			void OnStopTrackingTouch (SeekBar seekBar);
		}
	}

	public class RatingBar : ProgressBar
	{
		float rating;

		public RatingBar (Context context) : base (context) { }

		public int NumStars { get; set; } = 5;

		public float StepSize { get; set; } = 0.5f;

		/// <summary>A rating bar the user cannot change (android:isIndicator).</summary>
		public bool IsIndicator { get; set; }

		/// <summary>Kept within 0..NumStars and rounded to StepSize, as the bar shows it.</summary>
		public float Rating {
			get { return rating; }
			set {
				var r = value < 0 ? 0 : value > NumStars ? NumStars : value;
				rating = StepSize > 0 ? (float)(System.Math.Round (r / StepSize) * StepSize) : r;
			}
		}
	}
}
