/*
 * A tulip picture is built by tapping buttons in mainLayout, each toggling the matching "imgT-"
 * view in tulipLayout. Only the "imgBt-a" buttons show at first, and tapping one swaps them for
 * the "imgBt-b" set. GetTulipImages reads the visible layers back as a comma-separated string, and
 * setting Images restores them. Setting ReadOnly hides every button and the reset control and
 * stretches tulipLayout over mainLayout.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rabbit2.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TulipBuilder : ContentView
	{
		public string Images
		{
			get => (string)GetValue(ImagesProperty);
			set => SetValue(ImagesProperty, value);
		}

		public bool ReadOnly
		{
			get => (bool)GetValue(ReadOnlyProperty);
			set => SetValue(ReadOnlyProperty, value);
		}

		public TulipBuilder()
		{
			InitializeComponent();
			ImageButton_Tapped = new Command(ImageButton_TappedCommand);

			foreach (var view in mainLayout.Children)
			{
				if (view.ClassId != null && view.ClassId.StartsWith("imgBt-"))
				{
					// Substring(6) strips "imgBt-", so ClassId "imgBt-a1" passes "a1", which the
					// tap command turns into "imgT-a1".
					var fileName = view.ClassId.Substring(6);
					view.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ImageButton_Tapped, CommandParameter = fileName, NumberOfTapsRequired = 1 });
				}
			}

			ResetTulip();
		}

		private void ResetTulip()
        {
			foreach (var view in tulipLayout.Children)
			{
				if (view.ClassId != null && view.ClassId.StartsWith("imgT-"))
                {
					view.IsVisible = false;
				}
			}
			// After a reset only the "a" buttons are shown, and none when read-only.
			ShowHideButtons("imgBt-a", !ReadOnly);
			ShowHideButtons("imgBt-b", false);
		}

		public ICommand ImageButton_Tapped { get; private set; }

		private void ImageButton_TappedCommand(object obj)
		{
			var fileName = obj.ToString();
			// SingleOrDefault throws if two children share the ClassId.
			var view = tulipLayout.Children.SingleOrDefault(v => v.ClassId == "imgT-" + fileName);
			if (view != null)
			{
				view.IsVisible = !view.IsVisible;
			}
			// Only an "a" tap moves the buttons on to the "b" stage, while "b" taps just toggle
			// their layer.
			if (fileName.StartsWith("a"))
			{
				ShowHideButtons("imgBt-a", false);
				ShowHideButtons("imgBt-b", true);
			}
		}

		private void ShowHideButtons(string prefix, bool isVisible)
        {
			foreach (var view in mainLayout.Children.Where(v => v.ClassId != null && v.ClassId.StartsWith(prefix)))
			{
				view.IsVisible = isVisible;
			}
		}

		private void SetReadOnly()
		{
			ShowHideButtons("imgBt-a", false);
			ShowHideButtons("imgBt-b", false);
			btnReset.IsVisible = false;
			// Removing and re-adding the layout replaces its constraints so it fills mainLayout
			// from the origin.
			mainLayout.Children.Remove(tulipLayout);
			mainLayout.Children.Add(tulipLayout, xConstraint: Constraint.Constant(0), yConstraint: Constraint.Constant(0), widthConstraint: Constraint.RelativeToParent((parent) => parent.Width), heightConstraint: Constraint.RelativeToParent((parent) => parent.Height));
		}

		public void Reset_Tapped(object sender, EventArgs e)
        {
			ResetTulip();
		}

		public string GetTulipImages()
        {
			// Any visible child with a ClassId counts, and null comes back when none is visible.
			var images = tulipLayout.Children.Where(v => v.ClassId != null && v.IsVisible);
			if (images.Count() > 0)
				return string.Join(",", images.Select(v => v.ClassId));
			return null;
        }

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == ImagesProperty.PropertyName)
			{
				// A null or empty value leaves the current layers as they are, without a reset.
				if (!string.IsNullOrEmpty(Images))
				{
					var images = Images.Split(',');

					ResetTulip();

					foreach (var image in images)
					{
						// Entries must be full ClassIds such as "imgT-a1", the form GetTulipImages
						// produces.
						var view = tulipLayout.Children.SingleOrDefault(v => v.ClassId == image);
						if (view != null)
						{
							view.IsVisible = true;
						}
					}
				}
			}
			else if (propertyName == ReadOnlyProperty.PropertyName)
			{
				// Setting ReadOnly back to false does not bring the buttons back.
				if (ReadOnly)
				{
					SetReadOnly();
				}
			}
		}
	}
}
