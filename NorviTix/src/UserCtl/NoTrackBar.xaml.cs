/*
 * Wraps an inner bar control inside a border bd, passing its caption, unit, range, value, font
 * size and visibility flags straight through. The bar's ValueChanged is re-raised from this
 * control. On each size allocation the border is stretched to the full allocated size and given a
 * pill shape.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

using System;

namespace NorviTix.UserCtl {

    public partial class NoTrackBar : ContentView {

        public NoTrackBar() {
            InitializeComponent();

            // Subscribed after InitializeComponent so that bar already exists; the handler raises
            // a fresh empty EventArgs, so the inner event's arguments are not passed on.
            bar.ValueChanged += bar_ValueChanged;
        }

        private void bar_ValueChanged(object sender, EventArgs e) {
            ValueChanged?.Invoke(this, new EventArgs());
        }

        public string ParText {
            get => bar.ParText;
            set { bar.ParText = value; }
        }
        public bool ShowValText {
            get => bar.ShowValText;
            set { bar.ShowValText = value; }
        }
        public bool ShowPecText {
            get => bar.ShowPecText;
            set { bar.ShowPecText = value; }
        }
        public bool ShowParText {
            get => bar.ShowParText;
            set { bar.ShowParText = value; }
        }
        public string Unit {
            get => bar.Unit;
            set { bar.Unit = value; }
        }
        /// <summary>
        /// Value, Min and Max are not clamped or checked here; any range rules belong to bar.
        /// </summary>
        public float Value {
            get => bar.Value;
            set { bar.Value = value; }
        }
        public float Min {
            get => bar.Min;
            set { bar.Min = value; }
        }
        public float Max {
            get => bar.Max;
            set { bar.Max = value; }
        }
        public float FnSize {
            get => bar.FnSize;
            set { bar.FnSize = value; }
        }


        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            if (bd == null) return;
            bd.HeightRequest = height;
            bd.WidthRequest = width;

            // Corners get half the height, e.g. a height of 40 gives radius 20, so the ends are
            // semicircles when width is at least height; a new RoundRectangle is built on every
            // allocation.
            float radius = (float)height / 2;
            bd.StrokeShape = new RoundRectangle {
                CornerRadius = new CornerRadius(radius, radius, radius, radius),
            };

        }

        public event EventHandler<EventArgs> ValueChanged;




    }
}
