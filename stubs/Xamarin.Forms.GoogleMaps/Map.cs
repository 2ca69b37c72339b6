// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the Map view, keeping the
// region the camera shows and raising CameraIdled whenever the camera stops (after MoveToRegion,
// or after the user pans, which the phone stand-in does with PanTo).
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        bool idlePending;

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        // The region the camera shows; null until the camera is first moved.
        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public void MoveToRegion(MapSpan mapSpan) => MoveToRegion(mapSpan, true);

        // Moves the camera; it stops (CameraIdled) once the UI thread has finished its current
        // work. Several moves in a row end in one stop, at the last region.
        public void MoveToRegion(MapSpan mapSpan, bool animate)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            if (idlePending)
                return;
            idlePending = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                idlePending = false;
                RaiseCameraIdled();
            });
        }

        // The user moves the map so that target is at its centre; the camera then stops there.
        public void PanTo(Position target)
        {
            var radius = VisibleRegion?.Radius ?? Distance.FromMiles(1);
            VisibleRegion = MapSpan.FromCenterAndRadius(target, radius);
            RaiseCameraIdled();
        }

        void RaiseCameraIdled()
        {
            var region = VisibleRegion;
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(new CameraPosition(region.Center, ZoomFor(region.Radius))));
        }

        // The zoom level at which the span's diameter fills a 256-point-wide view: at zoom 0 the
        // whole equator does.
        static double ZoomFor(Distance radius)
        {
            const double EquatorMeters = 40075016.686;
            var diameter = Math.Max(radius.Meters * 2, 1);
            return Math.Max(0, Math.Log(EquatorMeters / diameter, 2));
        }
    }
}
