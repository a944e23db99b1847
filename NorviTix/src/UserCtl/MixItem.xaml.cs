/*
 * Shows a mix cell whose inner button btn and labels switch between two color schemes depending on
 * whether Value is zero. In square mode the button takes the smaller allocated side with a corner
 * radius of half its height, so it draws as a circle. Input and Output are plain strings,
 * defaulting to "In0" and "Out0", that callers set and read; nothing in this class uses them.
 * Clicking raises OnClicked with the item as sender.
 */
using System;
using System.Linq;


using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;

using SgDev;
using BradeNor;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.ComponentModel.Design.Serialization;

namespace NorviTix.UserCtl {
    public partial class MixItem : ContentView {
        float _value;
        bool _square = true;
        string _input = "In0";
        string _output = "Out0";
        public MixItem() {
            InitializeComponent();
        }

        public string Text {
            get { return lbl_Text.Text; }
            set { lbl_Text.Text = value; }
        }
        public string NumText {
            get { return lbl_Num.Text; }
            set { lbl_Num.Text = value; }
        }
        public bool Square {
            get { return _square; }
            set {
                _square = value;
                // The radius comes from the button's current HeightRequest whatever value Square
                // receives; e.g. a HeightRequest of 60 gives 30, and the MAUI default of -1 gives
                // -0.5, which Convert.ToInt32 rounds to 0.
                btn.CornerRadius = Convert.ToInt32((float)btn.HeightRequest / 2);
            }
        }
        public float Value {
            get { return _value; }
            set {
                _value = value;
                // Only exactly zero counts as off: white border and text on dark grey. Any other
                // value, including negatives, gives a blue border and blue text on white.
                if (_value == 0) {
                    btn.BorderColor = Colors.White;
                    btn.Background = Color.FromRgb(89, 89, 89);
                    lbl_Num.TextColor = Colors.White;
                    lbl_Text.TextColor = Colors.White;
                }
                else{ 
                    btn.BorderColor = Color.FromRgb(68, 140, 255);
                    btn.Background = Colors.White; 

                    lbl_Num.TextColor = Color.FromRgb(68, 140, 255);
                    lbl_Text.TextColor = Color.FromRgb(68, 140, 255);
                }
            }
        }

        public string Input {
            get { return _input; }
            set { _input = value; }
        }
        public string Output {
            get { return _output; }
            set { _output = value; }
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            // A width of -1 means no real size has been allocated yet, so nothing is computed from
            // it.
            if (btn == null || width == -1) return;
            if (_square) {
                double size = Math.Min(width, height);
                btn.WidthRequest = size;
                btn.HeightRequest = size;

                // Radius is half the new height, e.g. a 100x70 allocation gives a 70x70 button
                // with radius 35.
                btn.CornerRadius = Convert.ToInt32((float)btn.HeightRequest / 2);

            }
        }

        public event EventHandler<EventArgs> OnClicked;
        /// <summary>
        /// Sender is the MixItem, so handlers can read its Input, Output and Value.
        /// </summary>
        private async void btn_Clicked(object sender, EventArgs e) {
            OnClicked?.Invoke(this, e);
        }
    }
}
